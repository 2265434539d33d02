/*
 * Watches the places programs start from and flags new or re-enabled startup entries for one user
 * session. Run picks a valid session, marks all four Location values as changed and calls Check,
 * which loads the Main and Optimized boot store lists, rescans the marked locations and compares
 * each result with the stored entries. Re-enabled optimized entries are flagged in the store and
 * can start a boot scan re-analysis, while unknown entries that are neither hidden system items
 * nor blacklisted become findings. Findings are written to the per-session
 * StartupGuardChangesCache, and a popup is shown only if that cache then holds entries. The
 * marked-location set is shared under a lock, and _inCheck makes Check return at once while
 * another check is running.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Common.Tools.OptimizerHostClient;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Host.Services.Backends;
using Dalrotia.SystemSpeedup.Core.Host.Services.Startup;
using Dalrotia.SystemSpeedup.Core.Host.Services.Utilities;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    /// <summary>
    /// Dependencies arrive through Unity [Dependency] property injection, so they stay null until
    /// the container builds up the instance; Run and Check need them set first.
    /// </summary>
    public class BootWatchService : HostBaseService, IBootWatchServiceHost
    {
        /// <summary>
        /// Used to resolve a StartupSearchHelper both for each location search and once per check.
        /// </summary>
        [Dependency]
        public IUnityContainer Container { get; set; }

        [Dependency]
        public IRegistryBackend RegistryBackend { get; set; }

        [Dependency]
        public IUserModeHelperBackend UserModeHelperBackend { get; set; }

        [Dependency]
        public IBootProtectServiceHost BootProtectService { get; set; }

        [Dependency]
        public IBootScanServiceHost BootScanService { get; set; }

        [Dependency]
        public IBootStoreServiceHost BootStoreService { get; set; }

        [Dependency]
        public ILicenseServiceHost LicenseService { get; set; }

        /// <summary>
        /// The four kinds of startup place searched; SearchLocation maps each value to one
        /// StartupSearchHelper call.
        /// </summary>
        protected enum Location
        {
            Autostart,
            Registry,
            Services,
            Scheduler
        }

        /// <summary>
        /// Locations still to be rescanned. Run adds every value, and Check copies and clears it
        /// under the same lock. Because it is a HashSet, marking a location twice still scans it
        /// once.
        /// </summary>
        private readonly HashSet<Location> _changedLocations = new HashSet<Location>();

        /// <summary>
        /// Stays -1 until Run finds a session; any value below 1 means no user session, and Check
        /// and ShowStartupGuardPopup then skip user notification.
        /// </summary>
        private int _sessionId = -1;

        /// <summary>
        /// Registry key that holds the HideMicrosoft and GuardOptimizedEntries settings.
        /// </summary>
        private readonly string _bootOptimizerRegKey = Path.Combine(GlobalDefinitions.RegKey, "BootOptimizer");

        private bool _inCheck;

        /// <summary>
        /// Keeps the given id only if it is at least 1 and a matching ".usp" file exists in the
        /// session directory; otherwise it uses the detected current session. For example, Run(0)
        /// with a detected session 3 checks session 3. It returns Error only when no session is
        /// found; exceptions from Check are logged and OK is still returned.
        /// </summary>
        public DefaultResponse Run(int sessionId)
        {
            if (sessionId < 1 || !File.Exists($"{UserModeHelper.FullSessionDir}\\{sessionId}.usp"))
            {
                sessionId = GlobalFunctions.DetectCurrentUserSessionId();
                if (sessionId < 1)
                {
                    Log.Warning(LogModule.HOST_SERVICES, "BootWatch failed to start: no user session found");
                    return new DefaultResponse {Response = EResponse.Error};
                }
            }

            _sessionId = sessionId;
            // Points user-mode lookups in the backend at the same session the scan uses.
            UserModeHelperBackend.SessionId = sessionId;

            lock (_changedLocations)
            {
                // Marks every location so the first check rescans all startup places.
                foreach (Location location in Enum.GetValues(typeof (Location)))
                {
                    _changedLocations.Add(location);
                }
            }

            Log.Info(LogModule.HOST_SERVICES, "BootWatch checking session " + _sessionId, false);

            try
            {
                Check();
            }
            catch (Exception e)
            {
                Log.Error(LogModule.HOST_SERVICES, "Cannot check BootWatch items: " + e.Message);
            }

            return new DefaultResponse {Response = EResponse.OK};
        }

        /// <summary>
        /// Takes the store's update lock for one location, reads every item id and fetches each
        /// item, and returns the items that came back OK and non-null. Returns an empty list when
        /// the id query fails or yields no ids.
        /// </summary>
        private List<BootStoreItem> LoadBootStoreItems(BootStoreLocation location)
        {
            BootStoreBeginEndUpdateArgs args = new BootStoreBeginEndUpdateArgs
            {
                Location = location
            };
            // Backoff between lock attempts doubles with no cap or retry limit: waits are 10, 20,
            // 40, 80 ms and so on until BeginUpdate returns OK, so this call blocks while another
            // holder keeps the lock.
            int timeOut = 10;
            while (BootStoreService.BeginUpdate(args).Response != EResponse.OK)
            {
                Thread.Sleep(timeOut);
                timeOut = timeOut * 2;
            }

            var result = new List<BootStoreItem>();
            try
            {
                BootStoreGetClearItemsArgs itemArgs = new BootStoreGetClearItemsArgs
                {
                    Location = location
                };
                BootStoreGetItemsResponse itemsResponse = BootStoreService.GetItems(itemArgs);
                if (itemsResponse.Response == EResponse.OK && itemsResponse.ItemIds != null)
                {
                    foreach (long itemId in BootStoreService.GetItems(itemArgs).ItemIds)
                    {
                        BootStoreItemResponse itemResponse =
                            BootStoreService.GetItem(new BootStoreGetDeleteArgs
                            {
                                ItemId = itemId,
                                Location = location
                            });
                        if (itemResponse.Response == EResponse.OK && itemResponse.Item != null)
                        {
                            result.Add(itemResponse.Item);
                        }
                    }
                }
            }
            finally
            {
                // Runs in finally with the same args so the lock is released even if a fetch
                // throws.
                BootStoreService.EndUpdate(args);
            }
            return result;
        }

        /// <summary>
        /// Returns null for any failure, for instance when no service with that name exists; Check
        /// treats a null or empty name as an invalid service and skips the item.
        /// </summary>
        private string GetServiceDisplayName(string serviceName)
        {
            try
            {
                return new ServiceController(serviceName).DisplayName;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Runs the one search that matches the location and converts the results with
        /// StartupItemBase.ToBootStoreItem. Any exception, including an unknown location, is logged
        /// and yields an empty list, so one failing location does not stop the rest of the check.
        /// </summary>
        protected List<BootStoreItem> SearchLocation(Location location)
        {
            try
            {
                var service = Container.Resolve<StartupSearchHelper>();
                List<IStartupItemBase> searchResult;
                switch (location)
                {
                    case Location.Autostart:
                        searchResult =
                            service.FindFileItems(_sessionId).Select(i => (IStartupItemBase) i).ToList();
                        break;
                    case Location.Registry:
                        searchResult =
                            service.FindRegistryItems(_sessionId).Select(i => (IStartupItemBase) i).ToList();
                        break;
                    case Location.Services:
                        // The quick search yields names only, so each is wrapped in a
                        // ServiceStartupItem with the Default optimized state.
                        searchResult =
                            service.ServiceQuickSearch(false).Select(
                                s =>
                                    (IStartupItemBase)
                                        new ServiceStartupItem
                                        {
                                            ItemName = s,
                                            OptimizedState = BootStoreItemState.Default
                                        }).ToList();
                        break;
                    case Location.Scheduler:
                        searchResult =
                            service.FindSchedulerItems().Select(i => (IStartupItemBase) i).ToList();
                        break;
                    default:
                        throw new Exception("unknown location type");
                }

                Log.Spam(LogModule.HOST_SERVICES, "BootWatch SearchLocation: " + location + " " + searchResult.Count);
                return searchResult.Select(StartupItemBase.ToBootStoreItem).ToList();
            }
            catch (Exception e)
            {
                Log.Error(LogModule.HOST_SERVICES, $"BootWatch SearchLocation unknown error in {location}: {e.Message}");
                return new List<BootStoreItem>();
            }
        }

        /// <summary>
        /// Compares the current startup entries against the store and reports what is new or
        /// re-enabled. It is called from Run and is guarded by _inCheck.
        /// </summary>
        private void Check()
        {
            // Re-entry guard: a call made while a check is running returns without doing anything.
            if (_inCheck) return;
            _inCheck = true;
            try
            {
                Log.Info(LogModule.HOST_SERVICES, "BootWatch check...", false);
                // Main holds the known entries; Optimized holds their optimized copies, which are
                // matched back by Key.
                List<BootStoreItem> itemsStored = LoadBootStoreItems(BootStoreLocation.Main);
                List<BootStoreItem> itemsOptimized = LoadBootStoreItems(BootStoreLocation.Optimized);
                Log.Verbose(LogModule.HOST_SERVICES,
                    $"BootWatch check - items in db: {itemsStored.Count} ({itemsOptimized.Count})");
                var itemsSearched = new List<BootStoreItem>();
                List<Location> changedLocations;
                // The set is copied and cleared in one locked step. A location marked after this
                // point is scanned on the next check rather than lost. A second check with no new
                // marks searches nothing.
                lock (_changedLocations)
                {
                    changedLocations = _changedLocations.ToList();
                    _changedLocations.Clear();
                }
                foreach (Location location in changedLocations)
                {
                    itemsSearched.AddRange(SearchLocation(location));
                }

                Log.Verbose(LogModule.HOST_SERVICES,
                    "BootWatch check - actual number of items in scan locations: " + itemsSearched.Count);

                var searchHelper = Container.Resolve<StartupSearchHelper>();
                var hideMicrosoft = HideMicrosoft();
                var findings = new List<StartupGuardItem>();
                bool updateStore = false;
                var keepOptimized = KeepOptimizedEntries();
                foreach (BootStoreItem searchItem in itemsSearched)
                {
                    // Entries found in the Optimized or ReOptimized state are counted as positive
                    // changes and are never reported.
                    if ((searchItem.OriginalState == BootStoreItemState.Optimized) ||
                        (searchItem.OriginalState == BootStoreItemState.ReOptimized))
                    {
                        string itemName = (searchItem.Kind == BootStoreItemKind.Task) ? searchItem.SystemEntry : searchItem.Title;
                        Log.Info(LogModule.HOST_SERVICES,
                            "BootWatch - skip positive change: " + itemName +
                            " (" + searchItem.TargetIcon + ") @" + searchItem.Kind, false);
                        continue;
                    }

                    // Task items match a stored item on SystemPath and SystemEntry alone, while
                    // other kinds must also have an equal Title. For example, two registry entries
                    // with the same path and entry but different titles do not match.
                    BootStoreItem foundStoreItem = itemsStored.FirstOrDefault(oi =>
                    {
                        if (((searchItem.Kind == BootStoreItemKind.Task) ||
                             ((searchItem.Kind != BootStoreItemKind.Task) && (oi.Title == searchItem.Title))) &&
                            (oi.SystemPath == searchItem.SystemPath))
                        {
                            return oi.SystemEntry == searchItem.SystemEntry;
                        }
                        return false;
                    });
                    if (foundStoreItem != null)
                    {
                        string itemName = (searchItem.Kind == BootStoreItemKind.Task) ? searchItem.SystemEntry : searchItem.Title;
                        BootStoreItem foundInOptimized =
                            itemsOptimized.FirstOrDefault(item => item.Key == foundStoreItem.Key);
                        // A known entry counts as changed only when it is back in the Enabled
                        // state while the optimized copy records a different state, meaning an
                        // optimized entry was re-enabled. Known entries without such a change are
                        // skipped.
                        if ((foundInOptimized != null) &&
                            ((searchItem.OriginalState != foundInOptimized.OptimizedState) &&
                             (searchItem.OriginalState == BootStoreItemState.Enabled)))
                        {
                            MarkAsChanged(foundStoreItem);
                            Log.Spam(LogModule.HOST_SERVICES,
                                "BootWatch found a change in known entries: " + itemName +
                                " (" + searchItem.TargetIcon + ") @" + searchItem.Kind);
                            updateStore = true;
                            // With GuardOptimizedEntries on, a re-enabled entry is only flagged
                            // for re-analysis. With it off, the entry goes on through the filters
                            // below and can also be reported as a finding.
                            if (keepOptimized) continue;
                        }
                        else
                        {
                            Log.Spam(LogModule.HOST_SERVICES,
                                "BootWatch skip known: " + itemName +
                                " (" + searchItem.TargetIcon + ") @" + searchItem.Kind);
                            continue;
                        }
                    }

                    // Task items get their title from the service display name of SystemEntry,
                    // then their image path, publisher and system flag are recomputed from it. An
                    // entry with no display name is dropped.
                    if (searchItem.Kind == BootStoreItemKind.Task)
                    {
                        searchItem.Title = GetServiceDisplayName(searchItem.SystemEntry);
                        if (String.IsNullOrEmpty(searchItem.Title))
                        {
                            Log.Spam(LogModule.HOST_SERVICES,
                                "BootWatch skip invalid service: " + searchItem.SystemEntry +
                                " (" + searchItem.TargetIcon + ") @" + searchItem.Kind);
                            continue;
                        }
                        searchItem.TargetIcon = searchHelper.ServiceGetImagePath(searchItem.SystemEntry);
                        searchItem.Publisher = FileUtils.GetFilePublisher(searchItem.TargetIcon);
                        searchItem.IsSystem = StartupSearchHelper.IsSystem(searchItem.Publisher);
                    }

                    // System entries are dropped only while HideMicrosoft is on. Blacklist checks
                    // cover the entry, title and publisher. Everything that is left becomes a
                    // finding carrying its title and target path.
                    if (searchItem.IsSystem && hideMicrosoft)
                    {
                        Log.Spam(LogModule.HOST_SERVICES,
                            "BootWatch skipped system: " + searchItem.Title +
                            " (" + searchItem.TargetIcon + ") @" + searchItem.Kind);
                    }
                    else if (StartupSearchHelper.IsBlacklisted(searchItem.SystemEntry) ||
                             StartupSearchHelper.IsBlacklisted(searchItem.Title) ||
                             StartupSearchHelper.IsBlacklisted(searchItem.Publisher))
                    {
                        Log.Spam(LogModule.HOST_SERVICES,
                            "BootWatch skipped blacklisted: " + searchItem.Title +
                            " (" + searchItem.TargetIcon + ") @" + searchItem.Kind);
                    }
                    else
                    {
                        Log.Info(LogModule.HOST_SERVICES,
                            "BootWatch found new entry: " + searchItem.Title +
                            " (" + searchItem.TargetIcon + ") @" + searchItem.Kind, false);
                        findings.Add(new StartupGuardItem
                        {
                            Name = searchItem.Title,
                            Path = searchItem.TargetIcon
                        });
                    }
                }

                // Re-analysis runs at most once per check, and only when the setting is on and at
                // least one known entry was flagged.
                if (keepOptimized && updateStore)
                {
                    KeepOptimizedStartUpEntries();
                }

                Log.Verbose(LogModule.HOST_SERVICES, "BootWatch check - findings: " + findings.Count);
                // Findings are passed on only with a valid session, since the cache and the popup
                // are per session.
                if (findings.Count > 0 && _sessionId > 0)
                {
                    if (itemsStored.Count == 0)
                    {
                        Log.Warning(LogModule.HOST_SERVICES,
                            "BootWatch: No existing entries found in store - ignoring found entries");
                    }
                    // The first element is the command, and the rest are serialized findings. With
                    // an empty store every finding is sent under Ignore rather than Add. For
                    // example, an empty store with two findings gives ["Ignore", f1, f2].
                    var startupList = new List<string> {itemsStored.Count == 0 ? WatchFileCommands.Ignore.ToString() : WatchFileCommands.Add.ToString()};
                    startupList.AddRange(findings.Select(f => f.ToString()));
                    Log.Verbose(LogModule.HOST_SERVICES,
                        "BootWatch startup list: " + String.Join("\r\n", startupList));

                    // The list is parsed back inside UpdateUsersStartupGuardCache, so its first
                    // element must stay a WatchFileCommands name.
                    UpdateUsersStartupGuardCache(startupList);

                    // The popup depends on what the session cache holds after the update, not on
                    // this check's findings. The popup result is not used.
                    if (!StartupGuardChangesCache.Get(_sessionId).Any())
                    {
                        Log.Info(LogModule.HOST_SERVICES,
                            "BootWatch: No new findings - skipping popup", false);
                        return;
                    }

                    ShowStartupGuardPopup();
                }
            }
            finally
            {
                // Also reached by the early return above, so _inCheck is reset on every exit,
                // including exceptions.
                Log.Info(LogModule.HOST_SERVICES, "BootWatch ...check done", false);
                _inCheck = false;
            }
        }

        /// <summary>
        /// Parses the first element as a WatchFileCommands value and the rest with
        /// StartupGuardItem.FromString. Add and Ignore pass those items to the session cache, and
        /// any other parsed command clears it. An unparsable command logs a warning and changes
        /// nothing. The list must hold at least one element; Check always sends one.
        /// </summary>
        private void UpdateUsersStartupGuardCache(List<string> startupList)
        {
            WatchFileCommands command;
            if (!Enum.TryParse(startupList[0], out command))
            {
                Log.Warning(LogModule.HOST_SERVICES, "Unable to parse command from BootWatch watchfile");
                return;
            }

            var items = startupList.Skip(1).Select(l => StartupGuardItem.FromString(l)).ToList();

            switch (command)
            {
                case WatchFileCommands.Add:
                    if (startupList.Count > 0)
                    {
                        StartupGuardChangesCache.Add(_sessionId, items);
                    }
                    break;

                case WatchFileCommands.Ignore:
                    if (startupList.Count > 0)
                    {
                        StartupGuardChangesCache.Ignore(_sessionId, items);
                    }
                    break;

                default:
                    // Clear command
                    StartupGuardChangesCache.Clear(_sessionId);
                    break;
            }
        }

        /// <summary>
        /// Makes one attempt to lock Main, with no retry unlike LoadBootStoreItems. If the lock is
        /// refused, the item is neither flagged nor updated. EndUpdate runs in finally once the
        /// lock is held.
        /// </summary>
        private void MarkAsChanged(BootStoreItem item)
        {
            var args = new BootStoreBeginEndUpdateArgs {Location = BootStoreLocation.Main};
            if (BootStoreService.BeginUpdate(args).Response != EResponse.OK)
                return;
            try
            {
                item.IsChanged = true;
                BootStoreService.UpdateItem(new BootStoreAddUpdateArgs {Location = BootStoreLocation.Main, Item = item});
            }
            finally
            {
                BootStoreService.EndUpdate(args);
            }
        }


        /// <summary>
        /// Starts a boot scan analysis marked as coming from BootWatch, without forcing protection,
        /// then waits for it to finish. A non-OK start and any other exception are logged and
        /// swallowed, so the check continues.
        /// </summary>
        private void KeepOptimizedStartUpEntries()
        {
            Log.Verbose(LogModule.HOST_SERVICES, "Keeping optimized startup entries");
            try
            {
                var analyzeReponse = BootScanService.Analyze(new BootScanAnalyzeArgs {SessionId=_sessionId, FromBootWatch=true, ForceProtection=false});
                if (analyzeReponse.Response != EResponse.OK)
                    throw new Exception($"start analyzing startup entries returned {analyzeReponse.Response}");

                // Polls the scan status once per second until it reports Idle. There is no time
                // limit, so this call blocks the check for as long as the analysis runs.
                do
                {
                    // The scan status is polled once per second until it reports Idle. There is no
                    // time limit, so the check is held up for as long as the analysis runs.
                    Thread.Sleep(1000);
                    analyzeReponse = BootScanService.GetStatus();
                }
                while (analyzeReponse.Response != EResponse.Idle);
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.HOST_SERVICES, $"Keep optimized startup entries failed: {ex.Message}");
            }
        }

        private bool HideMicrosoft()
        {
            // Reads through RegistryBackend with 1 passed as the default, so hiding stays on
            // unless a stored value other than 1 is found.
            return 1 == RegistryBackend.ReadInteger(_bootOptimizerRegKey, "HideMicrosoft",
                Convert.ToInt32("1"));
        }

        private bool KeepOptimizedEntries()
        {
            // Unlike HideMicrosoft, reads through RegistryHelper; 1 is again passed as the
            // default.
            return 1 == RegistryHelper.ReadInteger(_bootOptimizerRegKey, "GuardOptimizedEntries",
                Convert.ToInt32("1"));
        }

        /// <summary>
        /// Returns false with no session, when UserInterface SilentMode is 1, when Spotlight
        /// messaging is enabled, or when the host client cannot connect. Otherwise it starts the
        /// popup executable from this assembly's directory in the user's session and returns true.
        /// </summary>
        private bool ShowStartupGuardPopup()
        {
            if (_sessionId < 1) return false;

            if (RegistryHelper.ReadInteger(Path.Combine(GlobalDefinitions.RegKey, "UserInterface"),
                "SilentMode", 0) == 1 || Spotlight.IsMessagingEnabled())
            {
                Log.Info(LogModule.HOST_SERVICES, "Silent mode or Spotlight messaging is active - not showing popup", false);
                return false;
            }

            OptimizerHostCommandsClient client = new OptimizerHostCommandsClient();
            if (client.Connect())
            {
                Log.Verbose(LogModule.HOST_SERVICES, "Showing startup guard popup");
                var strAppPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                    "Dalrotia.SystemSpeedup.UI.Popup.exe");
                // The single argument flag is "1" when the StartUpGuardForEveryone license feature
                // is enabled and "0" otherwise, giving for example "StartupGuardWindow 1".
                string result =
                    $"{(ServiceHelper.IsFeatureEnabled(LicenseFeature.StartUpGuardForEveryone, LicenseService) ? "1" : "0")}";
                client.StartProcess(client.CreateUniqueProcId("SystemSpeedupPopupStartupGuardWindow"), strAppPath,
                    "StartupGuardWindow " + result, _sessionId);
                client.Disconnect();
                return true;
            }
            return false;
        }

    }
}
