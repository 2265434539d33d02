/*
 * Sends analytics events and user-profile updates to Mixpanel through the Mixpanel.NET tracker and
 * engage clients, each built lazily once a tracking token is available. Every event's properties
 * start from a shared set of OS and launcher defaults, gain the caller's extra properties and a
 * distinct id taken from the generated device id, and go out at once when the connection status is
 * Online. Otherwise they are queued with a timestamp and flushed when the connection monitor next
 * reports Online. Sync, async and deferred tracking all run through TrackEventSync under one lock
 * that also guards the postponed queue. Async work items are counted so Dispose can wait briefly
 * for them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Dalrotia.OE.WinCore.Extensions;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.Utility;
using Mixpanel.NET;
using global::Mixpanel.NET.Engage;
using global::Mixpanel.NET.Events;
using ServiceStack;
using ServiceStack.Text;
using IEventTracker = Dalrotia.OE.WinCore.Interface.Utility.IEventTracker;

namespace Dalrotia.OE.WinCore.Utility
{
    /// <summary>
    /// Event tracker based on https://mixpanel.com/docs/api-documentation/http-specification-insert-data#track 
    /// </summary>
    public partial class MixpanelEventTracker : IEventTracker, IDisposable
    {
        public const string AliasEventName = "$create_alias";
        public const string AliasPropertyKey = "alias";
        public const string DistinctIdPropertyName = "distinct_id";

        private readonly Lazy<ILogger> logger = new Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        /// <summary>
        /// Upper bound on how long Dispose waits for running work items; it polls in 50 ms steps,
        /// so at most 60 sleeps.
        /// </summary>
        private const int WorkitemTimeoutMs = 3000;

        private static IEventTracker instance;

        private readonly IOeProductInfo oeProductInfo;
        private readonly IInternetConnectionMonitor internetConnectionMonitor;
        private readonly DefaultEventProperties defaultEventProperties = new DefaultEventProperties();
        /// <summary>
        /// Keyed by the UTC time each event was queued; PostponeEvent bumps a key by single ticks
        /// to keep keys unique, and SendPostponedEvents drops entries older than five days.
        /// </summary>
        private readonly Dictionary<DateTime, MixpanelEvent> postponedEvents = new Dictionary<DateTime, MixpanelEvent>();
        /// <summary>
        /// Serializes TrackEventSync and SendPostponedEvents, so the postponed queue and the lazily
        /// created clients are touched by one thread at a time.
        /// </summary>
        private readonly object lockObject = new object();

        private global::Mixpanel.NET.Events.IEventTracker eventTracker;
        private IEngage mixpanelEngage;
        private string mixpanelTrackingToken;
        /// <summary>
        /// Written only by the StatusChanged handler; until the monitor raises that event it keeps
        /// the enum's default value, and any status other than Online makes TrackEventSync queue
        /// events.
        /// </summary>
        private InternetConnectionStatus internetConnectionStatus;
        /// <summary>
        /// Number of thread-pool items currently inside TrackEventSync, changed with Interlocked
        /// and read by Dispose.
        /// </summary>
        private int runninWorkitemCount;
        private bool disposed;

        internal MixpanelEventTracker(IOeProductInfo oeProductInfo, IInternetConnectionMonitor internetConnectionMonitor)
        {
            this.oeProductInfo = oeProductInfo;
            this.internetConnectionMonitor = internetConnectionMonitor;
            // The handler is attached before InitializeAsync starts the monitor, so status changes
            // raised during initialization also reach it.
            this.internetConnectionMonitor.StatusChanged += (sender, args) =>
            {
                internetConnectionStatus = args.NewStatus;
                // Runs on every status change, but the flush returns at once unless the new status
                // is Online.
                SendPostponedEvents();
            };
            this.internetConnectionMonitor.InitializeAsync();
        }

        public static IEventTracker Instance
        {
            get { return instance ?? (instance = new MixpanelEventTracker(OeProductInfo.Instance, new InternetConnectionMonitor())); }
            internal set { instance = value; }
        }

        public bool EventTrackerEnabled { get; set; }

        /// <summary>
        /// While the field is null or empty, the getter reads the token from the OeProductInfo
        /// singleton, not from the injected oeProductInfo; an empty result is read again on the
        /// next access.
        /// </summary>
        internal string MixpanelTrackingToken
        {
            get
            {
                if (string.IsNullOrEmpty(mixpanelTrackingToken))
                {
                    mixpanelTrackingToken = OeProductInfo.Instance.TrackingToken;
                }

                return mixpanelTrackingToken;
            }
            set { mixpanelTrackingToken = value; }
        }

        internal IMixpanelHttp MixpanelHttp { get; set; }

        internal global::Mixpanel.NET.Events.IEventTracker EventTracker
        {
            get
            {
                // Every read re-appends the common and launcher properties to the defaults,
                // refreshing values such as "Launcher Last Seen"; a null or empty new value is
                // skipped, so the old one stays.
                Initialize();
                // CreateMixPanelTracker returns null without a token, and a null result is not
                // cached, so creation is retried on every read.
                return eventTracker ?? (eventTracker = CreateMixPanelTracker());
            }
            set { eventTracker = value; }
        }

        internal IEngage MixpanelEngage
        {
            get
            {
                // Built once, and only after a token is available; the profile methods treat a
                // null result as "skip".
                if (mixpanelEngage == null && !string.IsNullOrEmpty(MixpanelTrackingToken))
                {
                    mixpanelEngage = new MixpanelEngage(
                        MixpanelTrackingToken,
                        MixpanelHttp,
                        new MixpanelClientOptions
                        {
                            UseGet = true,
                            UseIpFromRequest = true,
                        });
                }

                return mixpanelEngage;
            }
            set { mixpanelEngage = value; }
        }

        private IEnumerable<KeyValuePair<string, object>> CommonProperties
        {
            get
            {
                var properties = new Dictionary<string, object>();
                // ToString(3) keeps major, minor and build, e.g. version 10.0.19045.0 becomes
                // "10.0.19045".
                properties["$os_version"] = Environment.OSVersion.Version.ToString(3);
                properties["$os"] = "Windows";
                properties["Os Language"] = DeviceInformation.Instance.Culture.Name;
                properties["Os Platform"] = WindowsInfo.OsPlatform;
                properties[".NET Version"] = DotNetInfo.Instance.GetHighestVersionInstalled();
                properties["Device ID"] = DeviceInformation.Instance.GeneratedDeviceId;
                return properties;
            }
        }

        /// <summary>
        /// Added to every event through the defaults, but added to the profile only when this is
        /// the master launcher.
        /// </summary>
        private IEnumerable<KeyValuePair<string, object>> MasterLauncherProperties
        {
            get
            {
                var properties = new Dictionary<string, object>
                {
                    { "Launcher Language", oeProductInfo.Culture.GetLongLanguage() },
                    { "Launcher Version", oeProductInfo.CurrentVersion.ToString() },
                    { "Launcher Partner ID", "dalrotia" },
                    { "Launcher Download Source", OeSharedSettings.DownloadSource },
                    { "Launcher Last Seen", GetMixpanelUtcDateTime() }
                };

                return properties;
            }
        }

        private IEnumerable<KeyValuePair<string, object>> ProfileSpecificProperties
        {
            get
            {
                // Keys embed the partner id in single quotes, e.g. partner id "abc" gives
                // "Launcher 'abc' Version"; RemoveObsoleteProfileProperties unsets the unquoted
                // spellings.
                var properties = new Dictionary<string, object>
                {
                    { "Launcher '" + oeProductInfo.PartnerId + "' Language", oeProductInfo.Culture.GetLongLanguage() },
                    { "Launcher '" + oeProductInfo.PartnerId + "' Version", oeProductInfo.CurrentVersion.ToString() },
                    { "Launcher '" + oeProductInfo.PartnerId + "' Download Source", OeSharedSettings.DownloadSource },
                    { "Launcher '" + oeProductInfo.PartnerId + "' Last Seen", GetMixpanelUtcDateTime() }
                };

                return properties;
            }
        }

        private void SendPostponedEvents()
        {
            // Checked outside the lock, so an offline status leaves the queue untouched without
            // waiting on a tracking call.
            if (internetConnectionStatus != InternetConnectionStatus.Online)
            {
                return;
            }

            lock (lockObject)
            {
                if (!postponedEvents.Any())
                {
                    return;
                }

                try
                {
                    // Only events queued within the last five days are sent; older ones are
                    // filtered out here and then removed by Clear, e.g. an event queued six days
                    // ago is discarded.
                    List<MixpanelEvent> events = postponedEvents
                        .Where(pair => pair.Key > DateTime.UtcNow.AddDays(-5))
                        .Select(pair => pair.Value)
                        .ToList();

                    // If Track throws, Clear is skipped and the queue is kept for the next status
                    // change to retry.
                    EventTracker.Track(events);
                    logger.Value.Debug("Sending {0} postponed events.", events.Count());
                    postponedEvents.Clear();
                }
                catch (Exception e)
                {
                    logger.Value.Warn("Event tracking for a list failed due Exception: {0}", e);
                }
            }
        }

        public void TrackEventSync(string eventName, Dictionary<string, string> additionalEventProperties)
        {
            lock (lockObject)
            {
                try
                {
                    // Reading EventTracker refreshes the defaults and may create the tracker; with
                    // no token or with tracking disabled the event is discarded, not queued.
                    if (EventTracker == null || !EventTrackerEnabled)
                    {
                        return;
                    }

                    var properties = MergeDefaultPropertiesWithAdditionalProperties(additionalEventProperties);

                    // A distinct id is added only when neither the defaults nor the caller
                    // supplied one.
                    if (!properties.ContainsKey(DistinctIdPropertyName))
                    {
                        properties[DistinctIdPropertyName] = GetDistinctId();
                    }

                    if (internetConnectionStatus != InternetConnectionStatus.Online)
                    {
                        // The merged properties, distinct id included, are stored, so a later
                        // flush needs no re-merging.
                        PostponeEvent(eventName, properties);
                        logger.Value.Debug("No internet connection. Event postponed: {0} {1}", eventName, additionalEventProperties == null ? string.Empty : additionalEventProperties.ToJson());
                        // Restarts the monitor's check so that a restored connection can raise
                        // StatusChanged and flush the queue.
                        internetConnectionMonitor.InitializeAsync();

                        return;
                    }

                    logger.Value.Debug("{0} {1}", eventName, additionalEventProperties == null ? string.Empty : additionalEventProperties.ToJson());
                    EventTracker.Track(eventName, properties);
                }
                catch (Exception e)
                {
                    // Every exception is logged and swallowed; callers never learn that an event
                    // was lost.
                    logger.Value.Warn("Event tracking failed due Exception: {0}", e);
                }
            }
        }

        private void PostponeEvent(string eventName, Dictionary<string, object> eventProperties)
        {
            // The Unix "time" property makes Mixpanel record when the event happened rather than
            // when the queued batch is sent.
            eventProperties.Add("time", DateTime.UtcNow.ToUnixTime());
            var postponedAt = DateTime.UtcNow;
            // Two events queued within the same tick get keys one tick apart, e.g. T and T+1, so
            // Add never meets a duplicate key.
            while (postponedEvents.ContainsKey(postponedAt))
            {
                postponedAt = postponedAt.AddTicks(1);
            }

            postponedEvents.Add(postponedAt, new MixpanelEvent(eventName, eventProperties));
        }

        public void TrackEventAsync(string eventName, Dictionary<string, string> additionalEventProperties)
        {
            // Returns at once; the counter is raised inside the work item and lowered in finally,
            // so a failing call still leaves the count balanced.
            ThreadPool.QueueUserWorkItem(obj =>
            {
                Interlocked.Increment(ref runninWorkitemCount);

                try
                {
                    TrackEventSync(eventName, additionalEventProperties);
                }
                finally
                {
                    Interlocked.Decrement(ref runninWorkitemCount);
                }
            });
        }

        /// <summary>
        /// defereTimeSpan is in milliseconds and blocks a pool thread while sleeping; zero or
        /// negative sends without delay, and a delay over 3000 ms outlasts Dispose's wait.
        /// </summary>
        public void TrackEventDeferredAsync(string eventName, int defereTimeSpan, Dictionary<string, string> additionalEventProperties = null)
        {
            ThreadPool.QueueUserWorkItem(obj =>
            {
                Interlocked.Increment(ref runninWorkitemCount);

                try
                {
                    if (defereTimeSpan > 0)
                    {
                        Thread.Sleep(defereTimeSpan);
                    }

                    TrackEventSync(eventName, additionalEventProperties);
                }
                finally
                {
                    Interlocked.Decrement(ref runninWorkitemCount);
                }
            });
        }

        private Dictionary<string, object> MergeDefaultPropertiesWithAdditionalProperties(Dictionary<string, string> additionalProperties)
        {
            // The defaults are copied so that per-event additions never leak into the shared
            // defaultEventProperties dictionary.
            var mergedEventProperties = new Dictionary<string, object>(defaultEventProperties.AsDictionary());

            if (additionalProperties != null)
            {
                foreach (var additionalProperty in additionalProperties)
                {
                    // Default keys win: a caller value for a key already present in the defaults
                    // is dropped silently.
                    if (!mergedEventProperties.ContainsKey(additionalProperty.Key)) // for example DistinctID property
                    {
                        mergedEventProperties.Add(additionalProperty.Key, additionalProperty.Value);
                    }
                }
            }

            return mergedEventProperties;
        }

        /// <summary>
        /// Three separate engage calls: set refreshes current values, set-once fills first-seen
        /// values, unset removes old key spellings; each returns silently without a token or engage
        /// client.
        /// </summary>
        public void UpdateProfile()
        {
            SetProfileProperties();
            SetOnceProfileProperties();
            RemoveObsoleteProfileProperties();
        }

        private void Initialize()
        {
            InitializeDefaultProperties();
        }

        /// <summary>
        /// Returns null when there is no token or when construction throws WebException, and
        /// EventTracker then retries on its next read.
        /// </summary>
        private global::Mixpanel.NET.Events.IEventTracker CreateMixPanelTracker()
        {
            if (string.IsNullOrEmpty(MixpanelTrackingToken))
            {
                return null;
            }

            try
            {
                var mixpanelOptions = new MixpanelClientOptions
                {
                    UseGet = true,
                    UseIpFromRequest = true,
                };

                return new MixpanelTracker(MixpanelTrackingToken, MixpanelHttp, mixpanelOptions);
            }
            catch (System.Net.WebException e)
            {
                logger.Value.Warn("Engage Tracking failed due to WebException: " + e.Message);
                return null;
            }
        }

        private void SetProfileProperties()
        {
            if (string.IsNullOrEmpty(MixpanelTrackingToken) || MixpanelEngage == null)
            {
                return;
            }

            // A fresh instance keeps profile values out of the event defaults, while still
            // dropping null and empty values.
            var properties = new DefaultEventProperties();
            properties.Append(CommonProperties);

            if (oeProductInfo.IsMasterLauncher)
            {
                properties.Append(MasterLauncherProperties);
            }

            properties.Append(ProfileSpecificProperties);

            MixpanelEngage.Set(GetDistinctId(), properties.AsDictionary());
        }

        private void SetOnceProfileProperties()
        {
            if (string.IsNullOrEmpty(MixpanelTrackingToken) || MixpanelEngage == null)
            {
                return;
            }

            // One timestamp is shared by all first-seen keys; Mixpanel's set-once keeps any value
            // a profile already has, so these record the first update only.
            var now = GetMixpanelUtcDateTime();
            var setOnceProperties = new Dictionary<string, object>
                {
                    { "First Seen", now },
                    { "Launcher '" + oeProductInfo.PartnerId + "' First Seen", now },
                };

            if (oeProductInfo.IsMasterLauncher)
            {
                setOnceProperties.Add("Launcher First Seen", now);
            }

            MixpanelEngage.SetOnce(GetDistinctId(), setOnceProperties);
        }

        private void RemoveObsoleteProfileProperties()
        {
            if (string.IsNullOrEmpty(MixpanelTrackingToken) || MixpanelEngage == null)
            {
                return;
            }

            // "DeviceID" and the unquoted partner keys are older spellings of "Device ID" and the
            // quoted keys set above.
            var obsoleteProperties = new List<string>
            {
                "DeviceID",
                "Launcher " + oeProductInfo.PartnerId + " Language",
                "Launcher " + oeProductInfo.PartnerId + " Version",
                "Launcher " + oeProductInfo.PartnerId + " Download Source",
                "Launcher " + oeProductInfo.PartnerId + " Last Seen",
                "Launcher " + oeProductInfo.PartnerId + " First Seen",
            };

            MixpanelEngage.Unset(GetDistinctId(), obsoleteProperties);
        }

        /// <summary>
        /// Format defined by Mixpanel
        /// 
        /// https://mixpanel.com/help/reference/export-api
        /// </summary>
        public static string GetMixpanelUtcDateTime()
        {
            // Second precision with no fraction and no zone suffix; the value is UTC although the
            // text does not say so.
            return DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss");
        }

        /// <summary>
        /// Called on every EventTracker read, so default values are recomputed and overwrite
        /// earlier ones under the same key.
        /// </summary>
        private void InitializeDefaultProperties()
        {
            defaultEventProperties.Append(CommonProperties);
            defaultEventProperties.Append(MasterLauncherProperties);
        }

        private string GetDistinctId()
        {
            // Falls back to an empty string so the distinct id is never null.
            return DeviceInformation.Instance.GeneratedDeviceId ?? string.Empty;
        }

        #region Disposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            if (disposing)
            {
                // Waits while work items are running, at most 3000 ms; running items are not
                // cancelled and the StatusChanged handler stays attached.
                for (int i = WorkitemTimeoutMs; runninWorkitemCount > 0 && i > 0; i -= 50)
                {
                    Thread.Sleep(50);
                }
            }

            // Set even when disposing is false, so any later call returns at once.
            disposed = true;
        }

        #endregion

        /// <summary>
        /// Property bag with a write-only indexer that skips null values and empty strings, so such
        /// a value never replaces an existing entry.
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
            /// Returns the live dictionary, not a copy;
            /// MergeDefaultPropertiesWithAdditionalProperties copies it before adding
            /// event-specific keys.
            /// </summary>
            public IDictionary<string, object> AsDictionary()
            {
                return dictionary;
            }

            public void Append(IEnumerable<KeyValuePair<string, object>> properties)
            {
                // Later entries with the same key overwrite earlier ones, unless the later value
                // is null or an empty string.
                foreach (var property in properties)
                {
                    this[property.Key] = property.Value;
                }
            }
        }
    }
}
