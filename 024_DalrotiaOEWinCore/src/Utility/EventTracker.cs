/*
 * Sends analytics events to Mixpanel, enriched with a shared set of device and product properties.
 * Every send path ends in TrackEventSync, which takes a lock, refreshes the default properties,
 * lazily builds the Mixpanel tracker from the tracking token, merges the caller's properties under
 * the defaults and adds a distinct id. The async variants only move that call onto a thread-pool
 * thread. SendDeviceUpdate sets a Mixpanel people profile from the same defaults under the same
 * distinct id.
 */
using System;
using System.Collections.Generic;
using Dalrotia.OE.WinCore.Extensions;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.Utility;
using Dalrotia.OE.WinCore.Utility;
using ServiceStack;
using ServiceStack.Text;
using System.Threading;
using ILogger = Dalrotia.OE.WinCore.Interface.ILogger;
using LoggerFacade = Dalrotia.OE.WinCore.LoggerFacade;

namespace Dalrotia.OE.WinCore.Utility
{
    public class EventTracker : IEventTracker
    {
        public const string AliasEventName = "$create_alias";
        public const string AliasPropertyKey = "alias";

        public const string DistinctIdPropertyName = "distinct_id";

        private static IEventTracker instance;

        private readonly IOeProductInfo oeProductInfo;
        private readonly ISoftAuthenticationIdStorage softAuthenticationIdStorage;
        
        private global::Mixpanel.NET.Events.IEventTracker mixPanelTracker;

        private readonly Lazy<ILogger> logger = new Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);
        private global::Mixpanel.NET.Engage.IEngage mixpanelEngage;
        private string mixpanelTrackingToken;

        private readonly DefaultEventProperties defaultEventProperties = new DefaultEventProperties();
        private readonly object lockObject = new object();

        public EventTracker(IOeProductInfo oeProductInfo, ISoftAuthenticationIdStorage softAuthenticationIdStorage)
        {
            this.oeProductInfo = oeProductInfo;
            this.softAuthenticationIdStorage = softAuthenticationIdStorage;
        }

        /// <summary>
        /// Built on first read with the production product info and registry-backed
        /// soft-authentication storage; an instance put in place earlier through the setter is
        /// returned instead.
        /// </summary>
        public static IEventTracker Instance
        {
            get
            {
                return instance ??
                       (instance =
                           new EventTracker(OeProductInfo.Instance, new SoftAuthenticationIdStorage(new RegistryAccess())));
            }
            internal set { instance = value; }
        }

        public bool EventTrackerEnabled { get; set; }

        /// <summary>
        /// While the stored token is null or empty it is re-read from the shared settings on every
        /// get, so a token that appears later is picked up; a non-empty token set explicitly wins.
        /// </summary>
        internal string MixpanelTrackingToken
        {
            get
            {
                if (string.IsNullOrEmpty(mixpanelTrackingToken))
                {
                    mixpanelTrackingToken = OeSharedSettings.TrackingToken;
                }
                return mixpanelTrackingToken;
            }
            set { mixpanelTrackingToken = value; }
        }

        internal global::Mixpanel.NET.IMixpanelHttp MixpanelHttp { get; set; }

        /// <summary>
        /// Each read refreshes the default properties first, and while no tracker exists it tries
        /// to build one, so a null result from an empty token or a WebException is retried on the
        /// next read.
        /// </summary>
        internal global::Mixpanel.NET.Events.IEventTracker MixPanelEventTracker
        {
            get
            {
                Initialize();
                return this.mixPanelTracker ?? (this.mixPanelTracker = this.CreateMixPanelTracker());
            }
            set { this.mixPanelTracker = value; }
        }

        /// <summary>
        /// Built once, the first time a non-empty token is available, and kept after that; null
        /// while there is no token.
        /// </summary>
        private global::Mixpanel.NET.Engage.IEngage MixpanelEngage
        {
            get
            {
                if (this.mixpanelEngage == null && !string.IsNullOrEmpty(MixpanelTrackingToken))
                {
                    this.mixpanelEngage = new global::Mixpanel.NET.Engage.MixpanelEngage(MixpanelTrackingToken, MixpanelHttp, new global::Mixpanel.NET.Engage.EngageOptions
                        {
                            UseGet = true,
                            UseIpFromRequest = true
                        });
                }
                return this.mixpanelEngage;
            }
        }

        public void TrackEventSync(string eventName, Dictionary<string, string> additionalEventProperties)
        {
            lock (lockObject)
            {
                try
                {
                    // The tracker getter runs before the enabled check, so default properties are
                    // refreshed even when tracking is off.
                    if (this.MixPanelEventTracker == null || !this.EventTrackerEnabled)
                    {
                        return;
                    }

                    var eventProperties = this.MergeDefaultPropertiesWithAdditionalProperties(additionalEventProperties);

                    // Provide a unique id to mixpanel
                    if (!eventProperties.ContainsKey(DistinctIdPropertyName))
                    {
                        // The defaults never hold this key, so a distinct_id passed by the caller
                        // is kept; otherwise the device id is used, or an empty string when there
                        // is none.
                        eventProperties[DistinctIdPropertyName] = GetDistinctId();
                    }

                    this.logger.Value.Debug("{0} {1}", eventName,
                        (additionalEventProperties == null) ? string.Empty : additionalEventProperties.ToJson());
                    this.MixPanelEventTracker.Track(eventName, eventProperties);
                }
                catch (Exception e)
                {
                    // Any exception, from building the properties or from the Mixpanel call, is
                    // swallowed here so tracking never breaks the caller.
                    this.logger.Value.Warn("Event tracking failed due Exception: {0}", e);
                }
            }
        }

        public void TrackEventAsync(string eventName, Dictionary<string, string> additionalEventProperties = null)
        {
            // Returns at once; the event is sent later on a pool thread, in no set order relative
            // to other queued events, and still serialized by the lock.
            ThreadPool.QueueUserWorkItem(
                obj => { TrackEventSync(eventName, additionalEventProperties); });
        }

        public void TrackEventDeferredAsync(string eventName, int defereTimeSpan, Dictionary<string, string> additionalEventProperties = null)
        {
            ThreadPool.QueueUserWorkItem(
                obj =>
                {
                    // The delay is in milliseconds and blocks the pool thread; zero or a negative
                    // value sends without waiting.
                    if (defereTimeSpan > 0)
                    {
                        Thread.Sleep(defereTimeSpan);
                    }

                    TrackEventSync(eventName, additionalEventProperties);
                });
        }

        private Dictionary<string, object> MergeDefaultPropertiesWithAdditionalProperties(
            Dictionary<string, string> additionalProperties)
        {
            // Copies the defaults so the merge leaves the shared dictionary untouched; on a key
            // clash the default wins, e.g. an additional "$os" of "Linux" is dropped and "Windows"
            // is sent.
            var mergedUnifiedEventProperties = new Dictionary<string, object>(this.defaultEventProperties.AsDictionary());
            if (additionalProperties != null)
            {
                foreach (var pair in additionalProperties)
                {
                    if (!mergedUnifiedEventProperties.ContainsKey(pair.Key))
                    {
                        mergedUnifiedEventProperties.Add(pair.Key, pair.Value);
                    }
                }
            }
            return mergedUnifiedEventProperties;
        }

        public void SendDeviceUpdate()
        {
            this.SetEngage();
        }

        private void Initialize()
        {
            this.InitializeDefaultProperties();
        }

        private global::Mixpanel.NET.Events.IEventTracker CreateMixPanelTracker()
        {
            if (string.IsNullOrEmpty(MixpanelTrackingToken))
            {
                return null;
            }

            try
            {
                return new global::Mixpanel.NET.Events.MixpanelTracker(MixpanelTrackingToken, MixpanelHttp,
                    new global::Mixpanel.NET.Events.TrackerOptions
                    {
                        UseGet = true, UseIpFromRequest = true
                    });
            }
            catch (System.Net.WebException e)
            {
                // Only a WebException from the constructor is handled; returning null, like the
                // empty-token case, makes the next MixPanelEventTracker read try again.
                this.logger.Value.Warn("Engage Tracking failed due to WebException: " + e.Message);
                return null;
            }
        }

        private void SetEngage()
        {
            InitializeDefaultProperties();
            // Without a token there is no engage client and the update is dropped; this path does
            // not depend on EventTrackerEnabled, runs outside the lock and lets exceptions reach
            // the caller.
            if (string.IsNullOrEmpty(MixpanelTrackingToken) || this.MixpanelEngage == null)
            {
                return;
            }

            this.MixpanelEngage.Set(this.GetDistinctId(), this.defaultEventProperties.AsDictionary());
        }

        /// <summary>
        /// Rerun before every send so the values are current; the indexer skips null and empty
        /// values, so a value that later becomes empty keeps its previous one.
        /// </summary>
        private void InitializeDefaultProperties()
        {
            this.defaultEventProperties["$os_version"] = Environment.OSVersion.Version.ToString(3);
            this.defaultEventProperties["$os"] = "Windows";
            this.defaultEventProperties["Os Language"] = DeviceInformation.Instance.Culture.Name;
            this.defaultEventProperties["Os Platform"] = WindowsInfo.OsPlatform;

            this.defaultEventProperties[".NET Version"] = new DotNetInfo().GetHighestVersionInstalled();


            this.defaultEventProperties["Launcher Language"] = this.oeProductInfo.Culture.GetLongLanguage();
            this.defaultEventProperties["Launcher Version"] = this.oeProductInfo.CurrentVersion.ToString();
            this.defaultEventProperties["Launcher Partner ID"] = "dalrotia";
            this.defaultEventProperties["Launcher Download Source"] = OeSharedSettings.DownloadSource;
            this.defaultEventProperties["SAUTH ID"] = this.softAuthenticationIdStorage.Load(SessionUtils.GetLoggedOnUserSid());
            this.defaultEventProperties["Device ID"] = DeviceInformation.Instance.GeneratedDeviceId;
        }

        private string GetDistinctId()
        {
            return DeviceInformation.Instance.GeneratedDeviceId ?? string.Empty;
        }

        /// <summary>
        /// Write-only map that ignores null values and empty strings, so setting a key never
        /// removes or blanks an earlier value.
        /// </summary>
        public class DefaultEventProperties
        {
            private readonly Dictionary<string, object> dictionary = new Dictionary<string, object>();

            public object this[string index]
            {
                set
                {
                    if (value == null)
                    {
                        return;
                    }

                    if (value is string && string.IsNullOrEmpty(value as string))
                    {
                        return;
                    }

                    dictionary[index] = value;
                }
            }

            /// <summary>
            /// Returns the live dictionary, not a copy; callers that must not change the defaults
            /// copy it first, as the merge does.
            /// </summary>
            public IDictionary<string, object> AsDictionary()
            {
                return dictionary;
            }
        }
    }
}
