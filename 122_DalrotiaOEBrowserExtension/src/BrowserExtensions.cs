/*
 * Tracks, for each user SID and each service identifier, which Chrome and Firefox extensions are
 * present and whether each is enabled, and answers queries about them. Two repositories raise
 * added, changed and removed events for single extensions. Each handler maps the extension ID to a
 * service ID through the matcher, records the result under the SID of the active session, and
 * raises ExtensionsChanged after the lock is released. The matcher is rebuilt at Start and
 * whenever the manifest updates. Start also runs when a valid session becomes active while the
 * module is stopped, and Stop discards all tracked state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.ServiceProcess;
using Dalrotia.Acp.Resources.ConnectServices;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

using Browser = Dalrotia.Acp.Resources.ConnectServices.Browser;
namespace Dalrotia.OE.BrowserExtension
{
    [Export(typeof(IBrowserExtensions))]
    public class BrowserExtensions : IBrowserExtensions, IServiceModule
    {
        private readonly IBrowserExtensionRepository chromeExtensionRepository;
        private readonly IBrowserExtensionRepository firefoxBrowserExtensionRepository;
        private readonly IBrowserExtensionInfoMatcher browserExtensionInfoMatcher;
        private readonly IBrowserInfo browserInfo;
        private readonly IManifestReader manifestReader;
        private readonly ISessionManager sessionManager;
        /// <summary>
        /// Chrome counts as enabled only when its settings hold "state" = "1", and Firefox only
        /// when they hold "active" = "true". The presence of the Chrome key alone is also what
        /// DetermineExtensionType uses to classify an extension as Chrome.
        /// </summary>
        private readonly KeyValuePair<string, string> chromeExtensionEnabledFlag = new KeyValuePair<string, string>("state", "1");
        private readonly KeyValuePair<string, string> firefoxExtensionEnabledFlag = new KeyValuePair<string, string>("active", "true");

        /// <summary>
        /// The outer key is the user SID and the inner key is the service identifier. Each value is
        /// the list of extensions seen for that service and user, and it can hold entries from both
        /// browsers. Every query, handler and Stop locks this dictionary object.
        /// </summary>
        internal readonly Dictionary<string, Dictionary<string, List<ExtensionInfo>>> ExtensionsDictionary = new Dictionary<string, Dictionary<string, List<ExtensionInfo>>>();

        [ImportingConstructor]
        public BrowserExtensions(IBrowserExtensionRepository chromeExtensionRepository,
                                 IBrowserExtensionRepository firefoxBrowserExtensionRepository,
                                 IBrowserExtensionInfoMatcher browserExtensionInfoMatcher,
                                 IBrowserInfo browserInfo,
                                 IManifestReader manifestReader,
                                 ISessionManager sessionManager)
        {
            this.chromeExtensionRepository = chromeExtensionRepository;
            // Both repositories feed the same handlers. The browser is worked out from the
            // extension's settings, not from which repository raised the event.
            this.chromeExtensionRepository.BrowserExtensionInfoAdded += OnBrowserExtensionInfoAdded;
            this.chromeExtensionRepository.BrowserExtensionInfoChanged += OnBrowserExtensionInfoChanged;
            this.chromeExtensionRepository.BrowserExtensionInfoRemoved += OnBrowserExtensionInfoRemoved;

            this.firefoxBrowserExtensionRepository = firefoxBrowserExtensionRepository;
            this.firefoxBrowserExtensionRepository.BrowserExtensionInfoAdded += OnBrowserExtensionInfoAdded;
            this.firefoxBrowserExtensionRepository.BrowserExtensionInfoChanged += OnBrowserExtensionInfoChanged;
            this.firefoxBrowserExtensionRepository.BrowserExtensionInfoRemoved += OnBrowserExtensionInfoRemoved;

            this.manifestReader = manifestReader;
            // A rebuilt matcher only affects later events. Entries already in ExtensionsDictionary
            // stay under the service ID they were stored with.
            this.manifestReader.ManifestUpdated += (sender, args) => UpdateBrowserExtensionInfoMatcher();

            this.sessionManager = sessionManager;
            this.browserExtensionInfoMatcher = browserExtensionInfoMatcher;
            this.browserInfo = browserInfo;

            sessionManager.ActiveSessionChanged += ActiveSessionChanged;
        }

        protected readonly Dalrotia.OE.WinCore.Lazy<ILogger> Logger = new Dalrotia.OE.WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        public event EventHandler<BrowserExtensonsChangedEventArgs> ExtensionsChanged;

        public event EventHandler Started;

        public string Name => "BrowserExtensions";

        public string CurrentUserSid
        {
            get
            {
                var activeSession = sessionManager.GetActiveSession();
                // An empty SID is returned when there is no valid session, and the handlers then
                // ignore the event.
                return activeSession.IsValid ? activeSession.UserSid : string.Empty;
            }
        }

        public bool IsStarted { get; private set; }

        public bool Start()
        {
            // The matcher is refreshed before the repositories start, because the handlers drop
            // any event whose extension ID the matcher cannot resolve yet.
            UpdateBrowserExtensionInfoMatcher();
            chromeExtensionRepository.Start();
            firefoxBrowserExtensionRepository.Start();

            IsStarted = true;
            Started?.Invoke(this, EventArgs.Empty);

            return true;
        }

        public bool Stop()
        {
            // The dictionary is cleared without raising ExtensionsChanged, so subscribers get no
            // removal notice for the discarded entries.
            IsStarted = false;
            chromeExtensionRepository.Stop();
            firefoxBrowserExtensionRepository.Stop();

            lock (ExtensionsDictionary)
            {
                ExtensionsDictionary.Clear();
            }

            return true;
        }

        public void OnSessionChange(int sessionId, SessionChangeReason reason)
        {
        }

        private void ActiveSessionChanged(object sender, ActiveSessionChangedEventArgs activeSessionChangedEventArgs)
        {
            // A session change only ever starts the module and never stops it.
            if (activeSessionChangedEventArgs.NewActiveSession.IsValid && !IsStarted)
            {
                Start();
            }
        }

        public List<ExtensionInfo> GetExtensionInfo(string serviceId, string userSid)
        {
            lock (ExtensionsDictionary)
            {
                if (IsExtensionInstalled(serviceId, userSid))
                {
                    // Only enabled entries are returned, as a new list. The result is empty when
                    // every entry is disabled, and null is returned instead when nothing is
                    // recorded for the service.
                    return ExtensionsDictionary[userSid][serviceId].Where(e => e.ExtensionEnabled).ToList();
                }
            }

            return null;
        }

        public bool IsExtensionInstalled(string serviceId, string userSid)
        {
            // The lock is re-entrant for the same thread, so the other locked methods can call
            // this while they already hold it. A null or empty SID yields false.
            lock (ExtensionsDictionary)
            {
                return !String.IsNullOrEmpty(userSid) &&
                       ExtensionsDictionary.ContainsKey(userSid) &&
                       ExtensionsDictionary[userSid].ContainsKey(serviceId);
            }
        }

        public bool IsExtensionEnabled(string serviceId, string userSid)
        {
            lock (ExtensionsDictionary)
            {
                return IsExtensionInstalled(serviceId, userSid) &&
                       ExtensionsDictionary[userSid][serviceId].Any(element => element.ExtensionEnabled);
            }
        }

        public bool IsExtensionEnabled(string serviceId, Browser browser, string userSid)
        {
            lock (ExtensionsDictionary)
            {
                // This works like the overload above, except that an entry only counts if it
                // belongs to the given browser and is enabled.
                return IsExtensionInstalled(serviceId, userSid) &&
                       ExtensionsDictionary[userSid][serviceId].Any(element => element.Browser == browser && element.ExtensionEnabled);
            }
        }

        private void OnBrowserExtensionInfoRemoved(object sender, EventArgs<BrowserExtensionInfo> eventArgs)
        {
            var serviceId = browserExtensionInfoMatcher.GetServiceId(eventArgs.Value.Key);
            var currentUserSid = CurrentUserSid;

            if (serviceId == null || String.IsNullOrEmpty(currentUserSid))
            {
                return;
            }

            // The handler and the payload are captured inside the lock, and the event is raised
            // after the lock is released so that subscribers do not run while it is held.
            EventHandler<BrowserExtensonsChangedEventArgs> changedHandler = null;
            List<ExtensionInfo> changedValue = null;

            lock(ExtensionsDictionary)
            {
                if (IsExtensionInstalled(serviceId, currentUserSid))
                {
                    ExtensionInfo existingExtension = ExtensionsDictionary[currentUserSid][serviceId]
                                                      .Find(element => element.ExtensionId == eventArgs.Value.Key);

                    // If Find matched nothing, Remove gets null and returns false. In that case
                    // changedHandler stays null.
                    if (ExtensionsDictionary[currentUserSid][serviceId].Remove(existingExtension))
                    {
                        changedHandler = ExtensionsChanged;
                        // The payload is the live list held in the dictionary, not a copy.
                        changedValue = ExtensionsDictionary[currentUserSid][serviceId];
                        if (changedValue.Count == 0)
                        {
                            // Once the last extension of a service is gone, its key is removed, so
                            // IsExtensionInstalled then returns false and subscribers receive an
                            // empty list.
                            ExtensionsDictionary[currentUserSid].Remove(serviceId);
                        }
                    }
                }
            }

            changedHandler.SafeInvoke(this, new BrowserExtensonsChangedEventArgs(serviceId, changedValue));
        }

        private void OnBrowserExtensionInfoChanged(object sender, EventArgs<BrowserExtensionInfo> eventArgs)
        {
            var serviceId = browserExtensionInfoMatcher.GetServiceId(eventArgs.Value.Key);
            var currentUserSid = CurrentUserSid;

            if (serviceId == null || String.IsNullOrEmpty(currentUserSid))
            {
                return;
            }

            EventHandler<BrowserExtensonsChangedEventArgs> changedHandler = null;
            List<ExtensionInfo> changedValue = null;

            lock (ExtensionsDictionary)
            {
                if (IsExtensionInstalled(serviceId, currentUserSid))
                {
                    ExtensionInfo existingExtension = ExtensionsDictionary[currentUserSid][serviceId]
                                                      .Find(element => element.ExtensionId == eventArgs.Value.Key);

                    if (existingExtension != null)
                    {
                        // The existing entry is updated in place, and its browser, enabled state,
                        // browser name and browser version are worked out again from the new
                        // settings.
                        SetExtensionInfo(eventArgs.Value, serviceId, DetermineExtensionType(eventArgs.Value), existingExtension);
                        changedHandler = ExtensionsChanged;
                        changedValue = ExtensionsDictionary[currentUserSid][serviceId];
                    }
                }
            }

            changedHandler.SafeInvoke(this, new BrowserExtensonsChangedEventArgs(serviceId, changedValue));
        }

        private void OnBrowserExtensionInfoAdded(object sender, EventArgs<BrowserExtensionInfo> eventArgs)
        {
            var serviceId = browserExtensionInfoMatcher.GetServiceId(eventArgs.Value.Key);
            var currentUserSid = CurrentUserSid;

            if (serviceId == null || String.IsNullOrEmpty(currentUserSid))
            {
                return;
            }

            List<ExtensionInfo> extensionInfo;

            lock (ExtensionsDictionary)
            {
                // The SID and service buckets are created on demand, so the first extension of a
                // service for a user creates both levels.
                if (!ExtensionsDictionary.ContainsKey(currentUserSid))
                {
                    ExtensionsDictionary.Add(currentUserSid, new Dictionary<string, List<ExtensionInfo>>());
                }

                if (!ExtensionsDictionary[currentUserSid].ContainsKey(serviceId))
                {
                    ExtensionsDictionary[currentUserSid].Add(serviceId, new List<ExtensionInfo>());
                }

                var info = new ExtensionInfo();
                SetExtensionInfo(eventArgs.Value, browserExtensionInfoMatcher.GetServiceId(eventArgs.Value.Key), DetermineExtensionType(eventArgs.Value), info);

                // No check for an entry with the same extension ID is made here. A repository
                // raises Added only for keys it did not already hold.
                ExtensionsDictionary[currentUserSid][serviceId].Add(info);
                extensionInfo = ExtensionsDictionary[currentUserSid][serviceId];
            }

            ExtensionsChanged.SafeInvoke(this, new BrowserExtensonsChangedEventArgs(serviceId, extensionInfo));
        }

        private string DetermineExtensionType(BrowserExtensionInfo browserExtensionInfo)
        {
            // Example: settings {"state":"0"} give chromeExtension even though the extension is
            // disabled. Any settings without a "state" key, including an empty dictionary, give
            // firefoxExtension.
            if (browserExtensionInfo.Settings.ContainsKey(chromeExtensionEnabledFlag.Key))
            {
                return "chromeExtension";
            }

            return "firefoxExtension";
        }

        private bool ExtensionEnabled(BrowserExtensionInfo browserExtensionInfo, string type)
        {
            if (type == "chromeExtension")
            {
                string value;
                // String == compares ordinally, so {"state":"1"} is enabled and {"state":"0"} is
                // not. For Firefox, {"active":"True"} would also count as disabled because the
                // case differs.
                return browserExtensionInfo.Settings.TryGetValue(chromeExtensionEnabledFlag.Key, out value) && value == chromeExtensionEnabledFlag.Value;
            }

            if (type == "firefoxExtension")
            {
                string value;
                return browserExtensionInfo.Settings.TryGetValue(firefoxExtensionEnabledFlag.Key, out value) && value == firefoxExtensionEnabledFlag.Value;
            }

            // Any other type is logged and treated as disabled.
            Logger.Value.Error("Unhandled InstallCheck.Type was provided to ExtensionEnabled method: {0}", type);
            return false;
        }

        private void SetExtensionInfo(BrowserExtensionInfo browserExtensionInfo, string serviceId, string type, ExtensionInfo extensionInfo)
        {
            var browser = type == "chromeExtension" ? Browser.Chrome : type == "firefoxExtension" ? Browser.Firefox : Browser.Unknown;

            extensionInfo.Browser = browser;
            extensionInfo.ServiceIdentifier = serviceId;
            extensionInfo.Type = type;
            extensionInfo.ExtensionId = browserExtensionInfo.Key;
            extensionInfo.ExtensionEnabled = ExtensionEnabled(browserExtensionInfo, type);
            extensionInfo.UserSid = CurrentUserSid;

            // The browser name and version are fetched from browserInfo on every add and change,
            // so they reflect the browser at the time of the event.
            extensionInfo.BrowserName = browserInfo.GetNameOf(browser);
            extensionInfo.BrowserVersion = browserInfo.GetVersionOf(browser);
        }

        private void UpdateBrowserExtensionInfoMatcher()
        {
            // Every service model from the manifest is passed in, and the matcher discards its old
            // map before building the new one.
            browserExtensionInfoMatcher.UpdateExtensionIdsServiceIdentifierMap(manifestReader.GetServiceModelDictionary().Values.ToList());
        }
    }
}
