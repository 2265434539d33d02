/*
 * Watches a user session's startup entries (autostart files, registry entries and services) for
 * entries that are disabled or not yet in the boot store. Run picks and validates the session,
 * seeds every Location into the shared _changedLocations set, then calls Check. Check loads the
 * stored Autoroot and Logon items, drains that set under a lock, searches each drained location
 * and filters the results. Known entries that were switched to disabled are marked changed and may
 * trigger a re-analysis. New entries go into a per-session watch file, which is handed to a popup
 * process launched in the session, or deleted if no popup starts.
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
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public partial class BootWatchService : HostBaseService
    {
        /// <summary>
        /// Locations still to be scanned; Run fills it and Check empties it, both under a lock on
        /// the set itself.
        /// </summary>
        private readonly HashSet<Location> _changedLocations = new HashSet<Location>();
        /// <summary>
        /// Stays -1 until Run accepts a session; the watch file and popup steps only run once it is
        /// positive.
        /// </summary>
        private int _sessionId = -1;
        private readonly string _bootOptimizerRegKey = Path.Combine(GlobalDefinitions.SpeedupRegKey, "BootOptimizer");

        /// <summary>
        /// These must be assigned before Run, since Check resolves helpers from Container and calls
        /// the boot store, registry and license services through them.
        /// </summary>
        public IUnityContainer Container { get; set; }
        public IRegistryBackend RegistryBackend { get; set; }
        public IUserModeHelperBackend UserModeHelperBackend { get; set; }
        public IBootProtectServiceHost BootProtectService { get; set; }
        public IBootScanServiceHost BootScanService { get; set; }
        public IBootStoreServiceHost BootStoreService { get; set; }
        public ILicenseServiceHost LicenseService { get; set; }

        public DefaultResponse Run(Int32 sessionId)
        {
            // A positive id is kept only if "<FullSessionDir>\<id>.usp" exists; an id of 0, or 5
            // with no 5.usp file, falls back to detecting the current session.
            if (sessionId < 1 || !File.Exists(String.Format("{0}\\{1}.usp", UserModeHelper.FullSessionDir, sessionId)))
            {
                sessionId = GlobalFunctions.DetectCurrentUserSessionId();
                if (sessionId < 1)
                {
                    Log.Error(LogModule.TrayIcoHost, "BootWatch failed to start: no user session found");
                    return new DefaultResponse { Response = EResponse.Fail };
                }
            }

            _sessionId = sessionId;
            UserModeHelperBackend.SessionId = sessionId;

            // Seeding every Location value makes the first check scan all locations, not just ones
            // reported as changed.
            lock (_changedLocations)
            {
                foreach (Location location in Enum.GetValues(typeof(Location)))
                    _changedLocations.Add(location);
            }

            Log.Info(LogModule.TrayIcoHost, "BootWatch checking session " + _sessionId);

            try
            {
                Check();
            }
            catch (Exception e)
            {
                Log.Error(LogModule.TrayIcoHost, "Cannot check BootWatch items: " + e.Message);
                // Resetting the flag here keeps later checks from being skipped forever after a
                // thrown exception.
                _inCheck = false;
            }

            return new DefaultResponse { Response = EResponse.Ok };
        }

        private List<BootStoreItem> LoadBootStoreItems(BootStoreLocation location)
        {
            // BeginUpdate is retried until it returns Ok, sleeping 10, 20, 40, 80 ms and so on,
            // doubling each time; EndUpdate in the finally block releases the update even if
            // reading throws.
            BootStoreBeginEndUpdateArgs res = new BootStoreBeginEndUpdateArgs { Location = location };
            int timeout = 10;
            while ((BootStoreService.BeginUpdate(res)).Response != EResponse.Ok)
            {
                Thread.Sleep(timeout);
                timeout = timeout * 2;
            }

            List<BootStoreItem> resultItems = new List<BootStoreItem>();
            try
            {
                BootStoreGetClearItemsArgs args = new BootStoreGetClearItemsArgs { Location = location };

                BootStoreGetItemsResponse response;
                IList<long> itemsIds;

                response = BootStoreService.GetItems(args);
                // Ids are read only on an Ok response with a non-null list; any single item whose
                // lookup fails or returns null is left out of the result.
                if (response.Response == EResponse.Ok && response.ItemIds != null)
                {
                    itemsIds = BootStoreService.GetItems(args).ItemIds;

                    foreach (long itemId in itemsIds)
                    {
                        BootStoreItemResponse itemResponse =
                            BootStoreService.GetItem(new BootStoreGetDeleteArgs { ItemId = itemId, Location = location });
                        if (itemResponse.Response == EResponse.Ok && itemResponse.Item != null)
                        {
                            resultItems.Add(itemResponse.Item);
                        }
                    }
                }
            }
            finally
            {

                BootStoreService.EndUpdate(res);
            }

            return resultItems;
        }

        private string GetServiceDisplayName(string serviceName)
        {
            try
            {
                // Any exception, such as a service name that is not installed, yields null, which
                // Check treats as an invalid service and skips.
                return new ServiceController(serviceName).DisplayName;
            }
            catch (Exception)
            {

            }

            return null;
        }

        protected List<BootStoreItem> SearchLocation(Location location)
        {
            try
            {
                StartupSearchHelper searchHelper = Container.Resolve<StartupSearchHelper>();

                List<IStartupItemBase> startupItems;

                switch (location)
                {
                    case Location.Autostart:
                        {
                            startupItems = searchHelper.FindFileItems(_sessionId).Select( (i) => (IStartupItemBase)i).ToList();
                            break;
                        }
                    case Location.Registry:
                        {
                            startupItems = searchHelper.FindRegistryItems(_sessionId).Select((i) => (IStartupItemBase)i).ToList();
                            break;
                        }
                    case Location.Services:
                        {
                            // The quick search yields only service names, so each one is wrapped
                            // in a service item whose optimized state is Disabled.
                            startupItems = searchHelper.ServiceQuickSearch(false).Select((s) => (IStartupItemBase)new ServiceStartupItem
                            {
                                ItemName = s,
                                OptimizedState = BootStoreItemState.Disabled
                            }).ToList();
                            break;
                        }
                    default:
                        // This throw is caught below, so an unrecognised location is logged and
                        // contributes an empty list.
                        throw new Exception("unknown location type");
                }

                Log.Spam(LogModule.TrayIcoHost, "BootWatch SearchLocation: " + location + " " + startupItems.Count);

                // Every found item, whatever its kind, is converted to a BootStoreItem so Check
                // can compare it with stored records.
                List<BootStoreItem> result = startupItems.Select(StartupItemBase.ToBootStoreItem).ToList();
                return result;
            }
            catch (Exception e)
            {
                Log.Error(LogModule.TrayIcoHost, String.Format("BootWatch SearchLocation unknown error in {0}: {1}", location, e.Message));
            }

            // A failing location yields an empty list, so one broken search does not stop the
            // other locations from being checked.
            return new List<BootStoreItem>();
        }

        private void Check()
        {
            // Skips re-entry while a check is running; if a check throws, Run clears the flag.
            if (_inCheck)
                return;

            _inCheck = true;

            Log.Info(LogModule.TrayIcoHost, "BootWatch check...");

            // Autoroot items are used to recognise entries; Logon items, joined to them by Key,
            // hold the optimized state to compare against.
            List<BootStoreItem> knownAutorootItems = LoadBootStoreItems(BootStoreLocation.Autoroot);
            List<BootStoreItem> knownLogonItems = LoadBootStoreItems(BootStoreLocation.Logon);

            Log.Verbose(LogModule.TrayIcoHost, String.Format("BootWatch check - items in db: {0} ({1})", knownAutorootItems.Count, knownLogonItems.Count));
            List<BootStoreItem> currentItems = new List<BootStoreItem>();

            List<Location> locationsToCheck;
            lock (_changedLocations)
            {
                // Copying and clearing under the lock means any location added while this check
                // runs stays queued for the next check.
                locationsToCheck = _changedLocations.ToList();
                _changedLocations.Clear();
            }

            foreach (Location location in locationsToCheck)
            {
                currentItems.AddRange(SearchLocation(location));
            }
            Log.Verbose(LogModule.TrayIcoHost, "BootWatch check - actual number of items in scan locations: " + currentItems.Count);

            StartupSearchHelper startupSearchHelper = Container.Resolve<StartupSearchHelper>();
            bool hideMicrosoftItems = HideMicrosoft();
            List<BootWatchItem> findings = new List<BootWatchItem>();

            bool changesDetected = false;
            bool analyzeStartup = KeepOptimizedEntries();

            foreach (BootStoreItem cItem in currentItems)
            {
                // Entries that are currently enabled or hidden count as positive changes and are
                // never reported.
                if (cItem.OriginalState == BootStoreItemState.Enabled || cItem.OriginalState == BootStoreItemState.Hidden)
                {
                    string itemName = cItem.Kind == BootStoreItemKind.Service ? cItem.SystemEntry : cItem.Title;
                    Log.Info(LogModule.TrayIcoHost, "BootWatch - skip positive change: " + itemName +
                        " (" + cItem.TargetIcon + ") @" + cItem.Kind);
                    continue;
                }

                // A service matches a stored item on SystemPath and SystemEntry alone; any other
                // kind must also have the same Title.
                var foundStoreItem = knownAutorootItems.FirstOrDefault(item => { return cItem.Kind == BootStoreItemKind.Service || (cItem.Kind != BootStoreItemKind.Service && item.Title == cItem.Title) ? item.SystemPath == cItem.SystemPath && item.SystemEntry == cItem.SystemEntry : false; });
                if (foundStoreItem != null)
                {
                    var foundEntryName = cItem.Kind == BootStoreItemKind.Service ? cItem.SystemEntry : cItem.Title;
                    var foundKnownItem = knownLogonItems.FirstOrDefault(item => item.Key == foundStoreItem.Key);

                    // Only a known entry that is now Disabled while its stored optimized state is
                    // something else counts as a change; every other known entry is skipped.
                    if (foundKnownItem != null && cItem.OriginalState != foundKnownItem.OptimizedState && cItem.OriginalState == BootStoreItemState.Disabled)
                    {
                        MarkAsChanged(foundStoreItem);
                        Log.Spam(LogModule.TrayIcoHost, "BootWatch found a change in known entries: " + foundEntryName +
                            " (" + cItem.TargetIcon + ") @" + cItem.Kind);
                        changesDetected = true;

                        // With guarding on, a changed entry is handled by the re-analysis below;
                        // with it off, the entry falls through and can be reported as a finding.
                        if (analyzeStartup)
                            continue;
                    }
                    else
                    {
                        Log.Spam(LogModule.TrayIcoHost, "BootWatch skip known: " + foundEntryName + " (" + cItem.TargetIcon + ") @" + cItem.Kind);
                        continue;
                    }
                }


                if (cItem.Kind == BootStoreItemKind.Service)
                {
                    // Services are shown by display name, and a service without one is dropped as
                    // invalid.
                    cItem.Title = GetServiceDisplayName(cItem.SystemEntry);
                    if (String.IsNullOrEmpty(cItem.Title))
                    {
                        Log.Spam(LogModule.TrayIcoHost, "BootWatch skip invalid service: " + cItem.SystemEntry +
                                " (" + cItem.TargetIcon + ") @" + cItem.Kind);
                        continue;
                    }

                    // The icon path comes from the service's image path, and the publisher read
                    // from that file decides IsSystem for the hide-Microsoft filter below.
                    cItem.TargetIcon = startupSearchHelper.ServiceGetImagePath(cItem.SystemEntry);
                    cItem.Publisher = StartupSearchHelper.GetFilePublisher(cItem.TargetIcon);
                    cItem.IsSystem = StartupSearchHelper.IsSystem(cItem.Publisher);
                }

                if (cItem.IsSystem && hideMicrosoftItems == true)
                {
                    Log.Spam(LogModule.TrayIcoHost, "BootWatch skipped system: " + cItem.Title +
                        " (" + cItem.TargetIcon + ") @" + cItem.Kind);
                    continue;
                }

                // A match on the system entry, the title or the publisher is enough to drop the
                // entry.
                if (StartupSearchHelper.IsBlacklisted(cItem.SystemEntry) ||
                    StartupSearchHelper.IsBlacklisted(cItem.Title) ||
                    StartupSearchHelper.IsBlacklisted(cItem.Publisher))
                {
                    Log.Spam(LogModule.TrayIcoHost, "BootWatch skipped blacklisted: " + cItem.Title +
                        " (" + cItem.TargetIcon + ") @" + cItem.Kind);
                    continue;
                }


                Log.Info(LogModule.TrayIcoHost, "BootWatch found new entry: " +
                    cItem.Title + " (" + cItem.TargetIcon + ") @" + cItem.Kind);
                findings.Add(new BootWatchItem
                {
                    Name = cItem.Title,
                    Path = cItem.TargetIcon
                });
            }

            // Re-analysis runs only when guarding is enabled and at least one known entry was
            // marked changed.
            if (analyzeStartup)
            {
                if (changesDetected)
                {
                    KeepOptimizedStartUpEntries();
                }
            }


            Log.Verbose(LogModule.TrayIcoHost, "BootWatch check - findings: " + findings.Count);

            if (findings.Count > 0 && _sessionId > 0)
            {
                String watchFileFullPath = Path.Combine(UserModeHelper.FullSessionDir, "bootwatch" + _sessionId + ".inf");

                // The first line is a command: AddIfMissing when the Autoroot store is empty,
                // otherwise Empty, followed by one CRLF-separated line per finding.
                string fileContents = (knownAutorootItems.Count == 0 ? WatchFileCommands.AddIfMissing : WatchFileCommands.Empty) + "\r\n";
                fileContents += string.Join("\r\n", 
                    findings.Select((f) => f.ToString()).ToArray());

                Log.Verbose(LogModule.TrayIcoHost, "BootWatch to watchfile: " + fileContents);

                IFileSystemBackend fileSystem = Container.Resolve<IFileSystemBackend>();
                // Any older watch file for this session is deleted, so the file holds only this
                // check's findings.
                if (fileSystem.FileExists(watchFileFullPath))
                {
                    fileSystem.DeleteFile(watchFileFullPath);
                }
                
                fileSystem.WriteAllText(watchFileFullPath, fileContents);


                // If no popup was started, the watch file is removed again so it is not left
                // behind.
                if (!ShowStartupGuardPopup(watchFileFullPath))
                {
                    FileUtils.DeleteFile(watchFileFullPath);
                }
            }

            Log.Info(LogModule.TrayIcoHost, "BootWatch ...check done");
            _inCheck = false;
        }

        private void MarkAsChanged(BootStoreItem item)
        {
            // Marks the entry changed inside its own Autoroot update; nothing is written when
            // BeginUpdate is not granted.
            BootStoreBeginEndUpdateArgs res = new BootStoreBeginEndUpdateArgs { Location = BootStoreLocation.Autoroot };
            // The early return is silent: Check still counts the change even when this update was
            // not granted.
            if (BootStoreService.BeginUpdate(res).Response != EResponse.Ok)
                return;

            try
            {
                item.IsChanged = true;
                BootStoreService.UpdateItem(new BootStoreAddUpdateArgs { Location = BootStoreLocation.Autoroot, Item = item });
            }
            finally
            {
                BootStoreService.EndUpdate(res);
            }
        }

        private void KeepOptimizedStartUpEntries()
        {
            Log.Verbose(LogModule.TrayIcoHost, "Keeping optimized startup entries");

            try
            {
                // Analyze must answer Ok just to start; the loop then polls once a second until
                // AnalyzeCompleted, and only Fail ends it with an error, so any other status keeps
                // it waiting.
                DefaultResponse response = BootScanService.Analyze(new BootScanAnalyzeArgs { SessionId = _sessionId, FromBootWatch = true});
                if (response.Response != EResponse.Ok)
                {
                    throw new Exception("start analyzing startup entries returned " + response.Response);
                }

                while (response.Response != EResponse.AnalyzeCompleted)
                {
                    Thread.Sleep(1000);
                    response = BootScanService.GetStatus();
                    if (response.Response == EResponse.Fail)
                        throw new Exception("analyzing startup entries returned " + response.Response);
                }
            }
            catch (Exception e)
            {
                // Errors are only logged, so Check goes on to write the watch file whether or not
                // the analysis finished.
                Log.Error(LogModule.TrayIcoHost, "Keep optimized startup entries failed: " + e.Message);
            }
        }

        private Boolean HideMicrosoft()
        {
            // A missing value reads as 1, so system entries are hidden unless the setting is
            // explicitly something other than 1.
            return 1 == RegistryBackend.ReadInteger(_bootOptimizerRegKey, "HideMicrosoft", Convert.ToInt32("1"));
        }

        private Boolean KeepOptimizedEntries()
        {
            // Guarding also defaults to on, but this value is read through RegistryHelper, not
            // RegistryBackend.
            return 1 == RegistryHelper.ReadInteger(_bootOptimizerRegKey, "GuardOptimizedEntries", Convert.ToInt32("1"));
        }

        private bool ShowStartupGuardPopup(string watchFileFullPath)
        {
            if (string.IsNullOrWhiteSpace(watchFileFullPath) || _sessionId < 1)
                return false;

            String uiRegKey = Path.Combine(GlobalDefinitions.SpeedupRegKey, "UserInterface");
            // SilentMode 1 suppresses the popup; returning false makes Check delete the watch
            // file.
            if (RegistryHelper.ReadInteger(uiRegKey, "SilentMode", 0) == 1)
            {
                return false;
            }

            OptimizerHostCommandsClient cmd = new OptimizerHostCommandsClient();
            // If the host command client cannot connect, nothing is started and the caller deletes
            // the watch file.
            if (cmd.Connect())
            {
                Log.Verbose(LogModule.TrayIcoHost, "Showing startup guard popup: " + watchFileFullPath);
                string optimizerUIPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Dalrotia.SystemSpeedup.UI.Popup.exe");
                // The arguments are the quoted watch file path followed by 1 or 0 for the
                // Antimalware feature, e.g. "<dir>\bootwatch3.inf" 1.
                string optimizerUIArgs = String.Format("\"{0}\" {1}", watchFileFullPath, ServiceHelper.IsFeatureEnabled(LicenseFeature.Antimalware, LicenseService) ? "1" : "0");
                // The popup is started in the watched session, not in the service's own session,
                // and the first argument is StartupGuardWindow.
                cmd.StartProcess("SystemSpeedupPopupStartupGuardWindow", optimizerUIPath, "StartupGuardWindow " + optimizerUIArgs, _sessionId);
                cmd.Disconnect();
                return true;
            }

            return false;
        }
    }
}
