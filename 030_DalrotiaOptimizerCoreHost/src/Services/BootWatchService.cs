/*
 * Detects startup entries that are new or that changed since they were stored, and asks the user
 * about them through a popup. Run picks a user session, flags every location as changed and runs
 * Check. Check loads the stored Autostart and Ignore entries, rescans only the flagged locations,
 * and drops entries that are known, restored, ignored, invalid, hidden system entries or
 * blacklisted. Known entries that changed are marked in the store and can trigger a fresh boot
 * scan. The remaining entries go into a per-session watch file, and a popup process is started in
 * the user's session to read it; the file is deleted when no popup is started.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.IO;
using System.Reflection;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Core.Host.Interfaces;
using Dalrotia.Optimizer.Common.Native;
using Dalrotia.Optimizer.Core.Host.Services.Backends;
using Dalrotia.Optimizer.Core.Host.Services.Startup;
using Dalrotia.Optimizer.Core.Host.Services.Utilities;
using Dalrotia.Optimizer.Core.Common.Library;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.Core.Host.Services
{
    /// <summary>
    /// Relies on property injection: the [Dependency] properties are expected to be set by the
    /// container before Run is called.
    /// </summary>
    public class BootWatchService : HostBaseService, IBootWatchServiceHost
    {
        /// <summary>
        /// The places that can be searched; these values are what Run adds to _changedLocations and
        /// what SearchLocation switches on.
        /// </summary>
        protected enum Location
        {
            Autostart = 0,
            Registry = 1,
            Services = 2
        }

        /// <summary>
        /// Locations to rescan on the next Check, shared under a lock on the set itself: Run adds
        /// every value, and Check copies and clears it, so each flag causes one scan.
        /// </summary>
        readonly HashSet<Location> _changedLocations = new HashSet<Location>();
        /// <summary>
        /// Session whose items are searched and whose popup is shown; it stays -1 until Run sets
        /// it, and while it is below 1 no popup is shown.
        /// </summary>
        int _sessionId = -1;
        /// <summary>
        /// Set while Check runs so that a second call returns at once.
        /// </summary>
        private bool _inCheck;
        /// <summary>
        /// Key holding the HideMicrosoft and GuardOptimizedEntries settings.
        /// </summary>
        readonly string _bootOptimizerRegKey = Path.Combine(GlobalDefinitions.OptimizerRegKey, "BootOptimizer");

        /// <summary>
        /// Used to resolve StartupSearchHelper and IFileSystemBackend at the point of use.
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
        /// Starts one check for a session. Returns Failed only when no usable session is found;
        /// errors thrown by Check are logged and still give Success.
        /// </summary>
        public DefaultResponse Run(int sessionId)
        {
            // A given id is kept only if it is at least 1 and a matching "<id>.usp" file exists in
            // the session directory; otherwise the current user session is detected, so 0, or an
            // id with no file, falls back to detection.
            if (sessionId < 1 || !File.Exists(string.Format(@"{0}\{1}.usp", UserModeHelper.FullSessionDir, sessionId)))
            {
                sessionId = GlobalFunctions.DetectCurrentUserSessionId();
                if (sessionId < 1)
                {
                    Log.Error(LogModule.BootWatchServiceHost, "BootWatch failed to start: no user session found");
                    return new DefaultResponse { Response = EResponse.Failed };
                }
            }
            // The backend gets the same id, so its helper calls act on this session.
            _sessionId = sessionId;
            UserModeHelperBackend.SessionId = sessionId;
            // Flagging every location makes this check rescan Autostart, Registry and Services in
            // full.
            lock (_changedLocations)
            {
                foreach (Location t in Enum.GetValues(typeof(Location)))
                {
                    _changedLocations.Add(t);
                }
            }

            Log.Info(LogModule.BootWatchServiceHost, "BootWatch checking session " + _sessionId);
            try
            {
                Check();
            }
            catch (Exception ex)
            {
                // Clears the guard so that a later Run can check again after a failure.
                _inCheck = false;
                Log.Error(LogModule.BootWatchServiceHost, "Cannot check BootWatch items: " + ex.Message);
            }
            return new DefaultResponse { Response = EResponse.Success };
        }

        /// <summary>
        /// Opens the BootStore and loads specified location entries.
        /// </summary>
        /// <returns>the list of BootStore entries</returns>
        private List<BootStoreItem> LoadBootStoreItems(BootStoreLocation location)
        {
            // The same args object is passed to EndUpdate in the finally block, pairing the two
            // calls.
            var beginArgs = new BootStoreBeginEndUpdateArgs { Location = location };
            var waitTime = 10;
            // Retries until the store grants the update, doubling the pause each time (10, 20, 40
            // ms and so on), with no limit on the number of tries.
            while (BootStoreService.BeginUpdate(beginArgs).Response != EResponse.Success)
            {
                // Wait if BootStore service is busy
                System.Threading.Thread.Sleep(waitTime);
                waitTime *= 2;
            }
            var items = new List<BootStoreItem>();
            try
            {
                var getItemsArgs = new BootStoreGetClearItemsArgs { Location = location };
                BootStoreGetItemsResponse getItemsResponse = BootStoreService.GetItems(getItemsArgs);
                // A failed or null id list gives an empty result rather than an exception; items
                // whose fetch fails or returns null are skipped, so the result can be shorter than
                // the id list.
                if (getItemsResponse.Response == EResponse.Success &&
                    getItemsResponse.ItemIds != null)
                {
                    List<long> itemIds = BootStoreService.GetItems(getItemsArgs).ItemIds;
                    foreach (long nItemId in itemIds)
                    {
                        var getItemArgs = new BootStoreGetDeleteArgs { ItemId = nItemId, Location = location };
                        var itemResponse = BootStoreService.GetItem(getItemArgs);
                        if (itemResponse.Response == EResponse.Success &&
                            itemResponse.Item != null)
                        {
                            items.Add(itemResponse.Item);
                        }
                    }
                }
            }
            finally
            {
                // Runs even if a GetItems or GetItem call throws, so the store is always released.
                BootStoreService.EndUpdate(beginArgs);
            }
            return items;
        }

        /// <summary>
        /// Returns the display name reported by the service control manager, or null if the lookup
        /// throws, for example for a service that is not installed; Check treats null or empty as
        /// an invalid service.
        /// </summary>
        private string GetServiceDisplayName(string serviceName)
        {
            try
            {
                var service = new ServiceController(serviceName);
                return service.DisplayName;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Searches for program artifacts in specified location.
        /// </summary>
        /// <returns>An empty list on runtime exception, otherwise the list of found entries</returns>
        protected List<BootStoreItem> SearchLocation(Location location)
        {
            const string lCLogPrefix = "BootWatch SearchLocation";
            try
            {
                var shelper = Container.Resolve<StartupSearchHelper>();

                // search entries in Autostart, HKLRun, Services entries:
                List<IStartupItemBase> sitems;
                // Autostart and Registry items come from the helper's file and registry searches
                // for the session. Services yields only names, so each becomes a
                // ServiceStartupItem with state Orig, which Check completes later from the service
                // name.
                switch (location)
                {
                    case Location.Autostart:
                        sitems = shelper.FindFileItems(_sessionId)
                            .Select(i => (IStartupItemBase)i).ToList();
                        break;
                    case Location.Registry:
                        sitems = shelper.FindRegistryItems(_sessionId)
                            .Select(i => (IStartupItemBase)i).ToList();
                        break;
                    case Location.Services:
                        List<string> services = shelper.ServiceQuickSearch(false);
                        sitems = services.Select(s => new ServiceStartupItem { ItemName = s, OptimizedState = BootStoreItemState.Orig })
                            .Select(i => (IStartupItemBase)i).ToList();
                        break;
                    default:
                        // Not reached for the three enum values; it is caught below like any other
                        // failure.
                        throw new Exception("unknown location type");
                }

                // convert to BootStoreItem entries:
                Log.Spam(LogModule.BootWatchServiceHost, lCLogPrefix + ": " + location + " " + sitems.Count);
                List<BootStoreItem> storeItems = sitems.Select(si => StartupItemBase.ToBootStoreItem(si)).ToList();
                return storeItems;
            }
            catch (Exception ex)
            {
                // A failure gives an empty list, so one failing location does not stop the others,
                // but its entries are not reported in this check.
                Log.Error(LogModule.BootWatchServiceHost, string.Format("{0} unknown error in {1}: {2}", lCLogPrefix, location, ex.Message));
                return new List<BootStoreItem>();
            }
        }

        /// <summary>
        /// Scans only the locations flagged since the last check; in this class only Run flags
        /// them.
        /// </summary>
        private void Check()
        {
            const string lCLogPrefix = "BootWatch";

            // Re-entry guard: a check that is already running is not started again. The flag is a
            // plain field and not locked; Run clears it if Check throws.
            if (_inCheck)
            {
                return;
            }
            _inCheck = true;
            Log.Info(LogModule.BootWatchServiceHost, lCLogPrefix + " check...");

            // load known entries and entries to ignore
            List<BootStoreItem> dbItems = LoadBootStoreItems(BootStoreLocation.Autostart);
            List<BootStoreItem> dbItemsIgnored = LoadBootStoreItems(BootStoreLocation.Ignore);
            Log.Verbose(LogModule.BootWatchServiceHost, string.Format("{0} check - items in db: {1} ({2})", lCLogPrefix, dbItems.Count, dbItemsIgnored.Count));

            // search entries in bootwatch backend
            var lItems = new List<BootStoreItem>();
            List<Location> locations;
            lock (_changedLocations)
            {
                // Copying and clearing under the lock lets Run flag locations again while this
                // scan runs without losing those flags.
                locations = _changedLocations.ToList();
                _changedLocations.Clear();
            }

            // collect entries from watch locations
            foreach (Location location in locations)
            {
                lItems.AddRange(SearchLocation(location));
            }
            Log.Verbose(LogModule.BootWatchServiceHost, lCLogPrefix + " check - actual number of items in scan locations: " + lItems.Count);

            var shelper = Container.Resolve<StartupSearchHelper>();
            // Search for new entries:
            bool hideMicrosofts = HideMicrosoft();
            var entriesToWatch = new List<BootWatchItem>();
            bool doKeepOptimizedStartupEntries = false;
            bool keepOptimized = KeepOptimizedEntries();
            foreach (BootStoreItem storeItem in lItems)
            {
                var bsi = storeItem;
                // Entries whose current state is BootRestore or IgnoredByUser are skipped before
                // any matching.
                if (bsi.OriginalState == BootStoreItemState.BootRestore || bsi.OriginalState == BootStoreItemState.IgnoredByUser)
                {
                    var entryName = (bsi.Kind == BootStoreItemKind.Service) ? bsi.SystemEntry : bsi.Title;
                    Log.Info(LogModule.BootWatchServiceHost, lCLogPrefix + " - skip positive change: " + entryName + " (" + bsi.TargetIcon + ") @" + bsi.Kind);
                    continue;
                }
                // Services match on SystemPath and SystemEntry only; other kinds must also match
                // on Title. The first matching stored entry is used.
                BootStoreItem foundStoreItem = dbItems.FirstOrDefault(oi => (bsi.Kind == BootStoreItemKind.Service ||
                                                                        ((bsi.Kind != BootStoreItemKind.Service) &&
                                                                         (oi.Title == bsi.Title))) &&
                                                                        (oi.SystemPath == bsi.SystemPath) &&
                                                                        (oi.SystemEntry == bsi.SystemEntry));
                if (foundStoreItem != null)
                {
                    var entryName = (bsi.Kind == BootStoreItemKind.Service) ? bsi.SystemEntry : bsi.Title;
                    BootStoreItem bootStoreItem = dbItemsIgnored.FirstOrDefault(item => item.Key == foundStoreItem.Key);
                    // A known entry counts as changed only if an ignored entry with the same Key
                    // exists, its OptimizedState differs from the current state, and the current
                    // state is Orig; every other known entry is skipped.
                    if (null != bootStoreItem &&
                        bsi.OriginalState != bootStoreItem.OptimizedState && bsi.OriginalState == BootStoreItemState.Orig)
                    {
                        MarkAsChanged(foundStoreItem);
                        Log.Spam(LogModule.BootWatchServiceHost, lCLogPrefix + " found a change in known entries: " + entryName + " (" + bsi.TargetIcon + ") @" + bsi.Kind);
                        // Any changed entry sets this flag, so one scan after the loop covers all
                        // of them instead of one scan per entry.
                        doKeepOptimizedStartupEntries = true;
                        if (keepOptimized)
                        {
                            // With keepOptimized off, the changed entry falls through and is
                            // reported like a new one.
                            continue; // avoid popup/watchfile for changed know entry
                        }
                    }
                    else
                    {
                        Log.Spam(LogModule.BootWatchServiceHost, lCLogPrefix + " skip known: " + entryName + " (" + bsi.TargetIcon + ") @" + bsi.Kind);
                        continue;
                    }
                }

                // make sure serivce will be shown by Windows Service Manager:
                if (bsi.Kind == BootStoreItemKind.Service)
                {
                    // A service's title is replaced here by its display name, which also serves as
                    // the validity test below.
                    bsi.Title = GetServiceDisplayName(bsi.SystemEntry);
                    if (string.IsNullOrEmpty(bsi.Title))
                    {
                        Log.Spam(LogModule.BootWatchServiceHost, lCLogPrefix + " skip invalid service: " + bsi.SystemEntry + " (" + bsi.TargetIcon + ") @" + bsi.Kind);
                        continue;
                    }
                    // set ImagePath and Publisher if type is Service (data is missing otherwise)
                    bsi.TargetIcon = shelper.ServiceGetImagePath(bsi.SystemEntry, false);
                    bsi.Publisher = FileUtils.GetFilePublisher(bsi.TargetIcon);
                    // The system flag is derived from the publisher and used by the hideMicrosofts
                    // filter next.
                    bsi.IsSystem = StartupSearchHelper.IsSystem(bsi.Publisher);
                }

                // ignore whitelisted entries
                if (bsi.IsSystem && hideMicrosofts)
                {
                    Log.Spam(LogModule.BootWatchServiceHost, lCLogPrefix + " skipped system: " + bsi.Title + " (" + bsi.TargetIcon + ") @" + bsi.Kind);
                    continue;
                }
                // The entry is dropped if its system entry, title or publisher is blacklisted.
                if (StartupSearchHelper.IsBlacklisted(bsi.SystemEntry) ||
                    StartupSearchHelper.IsBlacklisted(bsi.Title) ||
                    StartupSearchHelper.IsBlacklisted(bsi.Publisher))
                {
                    Log.Spam(LogModule.BootWatchServiceHost, lCLogPrefix + " skipped blacklisted: " + bsi.Title + " (" + bsi.TargetIcon + ") @" + bsi.Kind);
                    continue;
                }
                Log.Info(LogModule.BootWatchServiceHost, lCLogPrefix + " found new entry: " + bsi.Title + " (" + bsi.TargetIcon + ") @" + bsi.Kind);
                // Only the title and the target path reach the watch file.
                entriesToWatch.Add(new BootWatchItem { Name = bsi.Title, Path = bsi.TargetIcon });
            }

            // Runs after the loop, so one scan covers all changed entries; it blocks until that
            // scan ends.
            if (doKeepOptimizedStartupEntries && keepOptimized)
            {
                KeepOptimizedStartUpEntries();
            }

            Log.Verbose(LogModule.BootWatchServiceHost, lCLogPrefix + " check - findings: " + entriesToWatch.Count);

            // if items are found notify the user:
            if (entriesToWatch.Count > 0 && _sessionId > 0)
            {
                // An empty store still produces a file, but with IgnoreEntries as its first line
                // instead of Undefined.
                if (dbItems.Count == 0)
                {
                    Log.Warning(LogModule.BootWatchServiceHost, lCLogPrefix + ": No existing entries found in store - ignoring found entries");
                }

                var watchFileFullPath = Path.Combine(UserModeHelper.FullSessionDir, "bootwatch" + _sessionId + ".inf");
                // The file holds a command line followed by one line per finding, joined with
                // CRLF; for example, two findings with a non-empty store give three lines:
                // Undefined, then each entry's ToString.
                var watchFileContent = ((dbItems.Count == 0 ? WatchFileCommands.IgnoreEntries : WatchFileCommands.Undefined) + "\r\n");
                watchFileContent += String.Join("\r\n", entriesToWatch.Select(f => f.ToString()).ToArray());
                Log.Verbose(LogModule.BootWatchServiceHost, "BootWatch to watchfile: " + watchFileContent);

                var fsBackend = Container.Resolve<IFileSystemBackend>();
                // Deleting first replaces any file left by an earlier check for this session.
                if (fsBackend.FileExists(watchFileFullPath))
                {
                    fsBackend.DeleteFile(watchFileFullPath);
                }
                fsBackend.WriteAllText(watchFileFullPath, watchFileContent);

                // When no popup is started (silent mode, no host connection or no session), the
                // file is removed again.
                if (!ShowStartupGuardPopup(watchFileFullPath))
                {
                    FileUtils.DeleteFile(watchFileFullPath);
                }
            }
            Log.Info(LogModule.BootWatchServiceHost, "BootWatch ...check done");
            // Reset here only on normal completion; after an exception, Run clears it.
            _inCheck = false;
        }

        /// <summary>
        /// Sets IsChanged on the stored item and writes it back inside a BeginUpdate/EndUpdate pair
        /// on Autostart; the item is the instance loaded from the store, so its other fields are
        /// written back as loaded.
        /// </summary>
        private void MarkAsChanged(BootStoreItem item)
        {
            var beginArgs = new BootStoreBeginEndUpdateArgs { Location = BootStoreLocation.Autostart };
            BootStoreService.BeginUpdate(beginArgs);
            item.IsChanged = true;
            BootStoreService.UpdateItem(new BootStoreAddUpdateArgs
            {
                Location = BootStoreLocation.Autostart,
                Item = item
            });
            BootStoreService.EndUpdate(beginArgs);
        }

        /// <summary>
        /// Starts a boot scan analysis that is flagged as coming from BootWatch and does not force
        /// protection, then waits for it to end; any failure, including a refused start, is only
        /// logged.
        /// </summary>
        private void KeepOptimizedStartUpEntries()
        {
            Log.Verbose(LogModule.BootWatchServiceHost, "Keeping optimized startup entries");
            try
            {
                DefaultResponse dr = BootScanService.Analyze(new BootScanAnalyzeArgs
                    {
                        SessionId = _sessionId,
                        FromBootWatch = true,
                        ForceProtection = false
                    });

                if (dr.Response != EResponse.Success)
                {
                    throw new Exception("start analyzing startup entries returned " + dr.Response);
                }
                // Polls once per second until the scan reports Finished or Failed. No timeout
                // applies, so the check waits as long as the scan runs.
                do
                {
                    System.Threading.Thread.Sleep(1000);
                    dr = BootScanService.GetStatus();
                } while (dr.Response != EResponse.Finished && dr.Response != EResponse.Failed);
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.BootWatchServiceHost, "Keep optimized startup entries failed: " + ex.Message);
            }
        }

        /// <summary>
        /// True when HideMicrosoft reads 1, with 1 passed as the default; this value is read
        /// through RegistryBackend, while the next setting uses RegistryHelper.
        /// </summary>
        private bool HideMicrosoft()
        {
            return 1 == RegistryBackend.ReadInteger(_bootOptimizerRegKey, "HideMicrosoft", Convert.ToInt32("1"));
        }
        /// <summary>
        /// True when GuardOptimizedEntries reads 1, with 1 passed as the default.
        /// </summary>
        private bool KeepOptimizedEntries()
        {
            return 1 == RegistryHelper.ReadInteger(_bootOptimizerRegKey, "GuardOptimizedEntries", Convert.ToInt32("1"));
        }

        /// <summary>
        /// Returns true only after a popup start was requested; false tells Check to delete the
        /// watch file.
        /// </summary>
        private bool ShowStartupGuardPopup(string watchFileFullPath)
        {
            if (string.IsNullOrWhiteSpace(watchFileFullPath) || _sessionId < 1)
            {
                return false;
            }

            // check if silent mode is enabled:
            var regKey = Path.Combine(GlobalDefinitions.OptimizerRegKey, "UserInterface");
            // A SilentMode value of 1 suppresses the popup.
            if (RegistryHelper.ReadInteger(regKey, "SilentMode", 0) == 1)
            {
                return false;
            }

            var client = new OptimizerHostClient.OptimizerHostCommandsClient();
            // A process can be started in the user's session only over a host connection.
            if (false != client.Connect())
            {
                Log.Verbose(LogModule.BootWatchServiceHost, "Showing startup guard popup: " + watchFileFullPath);

                var popupExecuteable = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Dalrotia.Optimizer.UI.Popup.exe");
                // The arguments are the quoted watch file path and "1" or "0" for whether the
                // OptimizerPopup license feature is enabled.
                var args = string.Format("\"{0}\" {1}", watchFileFullPath, ServiceHelper.IsFeatureEnabled(LicenseFeature.OptimizerPopup, LicenseService) ? "1" : "0");
                // this executable runs in system context, so a user has to confirm the guard popup window to proceed:
                client.StartProcess("OptimizerPopupStartupGuardWindow", popupExecuteable, "StartupGuardWindow " + args, _sessionId);

                client.Disconnect();
                // True means the start was requested through the host, not that the window was
                // shown.
                return true;
            }
            return false;
        }
    }
}
