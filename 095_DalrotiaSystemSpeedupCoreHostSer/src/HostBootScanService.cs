/*
 * Analyzes startup entries (files, registry, services, scheduled tasks) on a background thread and
 * rebuilds the unoptimized boot store from what it finds. Analyze opens an update on the
 * unoptimized store and starts the thread. The thread snapshots and clears that store, counts
 * items and adds those that pass exclusions and scan rules, then commits. After the commit it
 * prunes optimized entries whose keys no longer exist and either reruns boot protection or
 * resolves collisions. If anything changed it rescans once. Counters and the cancel flag are
 * shared between the scan thread and the Cancel and GetStatus callers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Definitions;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Host.Database;
using Dalrotia.SystemSpeedup.Core.Host.Database.Entities;
using Dalrotia.SystemSpeedup.Core.Host.Database.Interfaces;
using Dalrotia.SystemSpeedup.Core.Host.Interfaces;
using Dalrotia.SystemSpeedup.Core.Host.Services.Backends;
using Dalrotia.SystemSpeedup.Core.Host.Services.Utilities;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public class HostBootScanService : HostBaseService, IBootScanServiceHost
    {
        /// <summary>
        /// Path.Combine joins the base registry key and the subkey with a backslash; the scan reads
        /// the GuardOptimizedEntries value under it.
        /// </summary>
        private readonly string _bootOptimizerRegKey = Path.Combine(GlobalDefinitions.RegKey, "BootOptimizer");
        /// <summary>
        /// The properties below are filled by Unity property injection when the service is resolved
        /// from the container.
        /// </summary>
        [Dependency]
        public IUnityContainer Container { get; set; }

        [Dependency]
        public IBootStoreServiceHost StoreService { get; set; }

        [Dependency]
        public IAcpService AcpService { get; set; }

        [Dependency]
        public IBootScanRulesBackend ScanRules { get; set; }

        [Dependency]
        public IRegistryBackend RegistryBackend { get; set; }

        [Dependency]
        public IBootApplyServiceHost BootApplyService { get; set; }

        [Dependency]
        public IBootProtectServiceHost BootProtectService { get; set; }

        [Dependency]
        public IDatabaseService DatabaseService { get; set; }

        [Dependency]
        public IScheduledStartupBackend ScheduledStartupBackend { get; set; }

        /// <summary>
        /// Initialized and loaded per session by ScanThreadAction and unloaded after the scan;
        /// AddToStore and IsSafeStartupItem both filter through it.
        /// </summary>
        private readonly BootOptimizerExclusions _exclusions = new BootOptimizerExclusions();
        /// <summary>
        /// Store items still flagged new or changed, gathered across the outer scan and its nested
        /// rescan, then cleared by ResetNewOrChangedItems.
        /// </summary>
        private readonly List<BootStoreItem> _newOrChangedItems = new List<BootStoreItem>();

        private Thread _scanThread;
        /// <summary>
        /// Written by Cancel on the caller's thread and read by the scan thread between startup
        /// categories.
        /// </summary>
        private bool _canceled;
        private bool _fromBootWatch;
        private long _safeToOptimizeCount;
        private long _totalToOptimizeCount;
        private bool _bootProtectEnabled;
        /// <summary>
        /// Snapshot of the unoptimized store taken at the start of a scan; null outside a scan or
        /// when the store was empty.
        /// </summary>
        private List<BootStoreItem> _storeExistingItems;

        #region Service releted

        private bool ScanIsBusy()
        {
            return CleanerCommonUtils.ThreadIsBusy(ref _scanThread);
        }


        private void LoadExistingItemsFromStore()
        {
            // Drops any snapshot left from a previous run, so an early return below leaves the
            // field null.
            UnloadExistingItems();

            var response = StoreService.GetItems(new BootStoreGetClearItemsArgs { Location = BootStoreLocation.Unoptimized });
            // On failure or an empty store the location is not cleared, and AddToStore then takes
            // its first-scan branch.
            if ((response.Response != EResponse.Success) || !response.ItemIds.Any()) return;
            _storeExistingItems = new List<BootStoreItem>(response.ItemIds.Count);

            foreach (var itemId in response.ItemIds)
            {
                var item = StoreService.GetItem(new BootStoreGetDeleteArgs { Location = BootStoreLocation.Unoptimized, ItemId = itemId });
                if ((item.Response == EResponse.Success) && (item.Item != null)) _storeExistingItems.Add(item.Item);
            }

            // The location is emptied so the scan can repopulate it; the old items survive only in
            // _storeExistingItems for carrying flags over.
            StoreService.ClearItems(new BootStoreGetClearItemsArgs { Location = BootStoreLocation.Unoptimized });
        }

        /// <summary>
        /// Deletes optimized records whose key no longer appears among the freshly scanned
        /// unoptimized items. Keys are compared with ordinal string equality.
        /// </summary>
        private void RemoveAbsentOptimizedItemsFromStore()
        {
            var response = StoreService.GetItems(new BootStoreGetClearItemsArgs { Location = BootStoreLocation.Unoptimized });
            if ((response.Response != EResponse.Success) || !response.ItemIds.Any()) return;

            /* unoptimized (ie, real) items first */
            var unOptimizedKeys = new List<string>(response.ItemIds.Count);
            foreach (var itemId in response.ItemIds)
            {
                var respItem = StoreService.GetItem(new BootStoreGetDeleteArgs { Location = BootStoreLocation.Unoptimized, ItemId = itemId });
                if ((respItem.Response == EResponse.Success) && (respItem.Item != null))
                    unOptimizedKeys.Add(respItem.Item.Key);
            }

            /* now, optimized db items */
            var optimized = StoreService.GetItems(new BootStoreGetClearItemsArgs { Location = BootStoreLocation.Optimized });
            // Returning here happens before BeginUpdate, so no unmatched EndUpdate is issued.
            if ((optimized.Response != EResponse.Success) || !optimized.ItemIds.Any())
            {
                return;
            }

            StoreService.BeginUpdate(new BootStoreBeginEndUpdateArgs { Location = BootStoreLocation.Optimized, CommitOnEndUpdate = false });
            try
            {
                foreach (var itemId in optimized.ItemIds)
                {
                    var dbItem = StoreService.GetItem(new BootStoreGetDeleteArgs { Location = BootStoreLocation.Optimized, ItemId = itemId });
                    if ((dbItem.Response != EResponse.Success) || dbItem.Item == null || unOptimizedKeys.Any(key => key.Equals(dbItem.Item.Key)))
                        continue;

                    Log.Verbose(LogModule.Host, "Remove optimized but not found boot item: " + dbItem.Item.Title);

                    StoreService.DeleteItem(new BootStoreGetDeleteArgs { Location = BootStoreLocation.Optimized, ItemId = itemId });

                    // An entry that optimization had disabled and that is now gone is handed to
                    // the scheduled startup backend with OptimizedState Enabled and CurrentState
                    // Disabled.
                    if (dbItem.Item.OptimizedState == BootStoreItemState.Disabled)
                    {
                        var item = StartupItemBase.FromBootStoreItem(dbItem.Item);
                        item.OptimizedState = BootStoreItemState.Enabled;
                        item.CurrentState = BootStoreItemState.Disabled;
                        ScheduledStartupBackend.Update(new List<IStartupItemBase> { item });
                    }

                    /* else the optimized item is already ok */
                }
            }
            finally
            {
                // Closing the update in finally keeps the optimized location from staying open if
                // a delete or backend update throws.
                StoreService.EndUpdate(new BootStoreBeginEndUpdateArgs { Location = BootStoreLocation.Optimized });
            }


        }

        private void UnloadExistingItems()
        {
            if (_storeExistingItems != null)
            {
                _storeExistingItems.Clear();
            }
            _storeExistingItems = null;
        }

        /// <summary>
        /// Carries flags from the previous snapshot onto matching scanned items by key, then stores
        /// the items that are not excluded and pass the scan rules. With a snapshot, an unmatched
        /// key is marked new. Without one, as on the first scan, nothing is marked new, so a full
        /// initial scan does not flood the new list.
        /// </summary>
        private void AddToStore(List<BootStoreItem> items)
        {
            if ((_storeExistingItems != null) && _storeExistingItems.Any())
            {
                foreach (var item in items)
                {
                    var storeExistingItem = _storeExistingItems.FirstOrDefault(it => it.Key.Equals(item.Key));
                    if (storeExistingItem != null)
                    {
                        item.IsChanged = storeExistingItem.IsChanged;
                        item.IsNew = storeExistingItem.IsNew;
                        item.InitiallyValid = storeExistingItem.InitiallyValid;
                        if (storeExistingItem.IsChanged || storeExistingItem.IsNew)
                        {
                            var inList = _newOrChangedItems.FirstOrDefault(it => it.Key.Equals(storeExistingItem.Key));
                            if (inList != null) { inList.Id = storeExistingItem.Id; } //avoid a deletion by KeepOnlyItems
                            else _newOrChangedItems.Add(storeExistingItem);  //add to make a notification about changed or new optimized item.
                        }
                    }
                    else
                    {
                        item.IsNew = true;
                        item.InitiallyValid = item.IsValid;
                    }
                }
            }
            else
            {
                foreach (var item in items)
                {
                    item.IsNew = false;
                    item.InitiallyValid = item.IsValid;

                }
            }

            // Flagging runs over all items first, but only items that survive the exclusion match
            // and the scan rules reach the store.
            foreach (var item in items)
            {
                if (_exclusions.Match(item))
                {
                    continue;
                }

                if (ScanRules.Apply(item))
                {
                    StoreService.AddItem(new BootStoreAddUpdateArgs { Location = BootStoreLocation.Unoptimized, Item = item });
                }
            }
        }

        /// <summary>
        /// Converts typed startup items to store items and reuses the list overload; an empty list
        /// returns early so no work is done.
        /// </summary>
        private void AddToStore<T>(List<T> items) where T : IStartupItemBase
        {
            if (!items.Any())
            {
                return;
            }

            var bootItems = new List<BootStoreItem>(items.Count);
            bootItems.AddRange(items.Select(regItem => StartupItemBase.ToBootStoreItem(regItem)));
            AddToStore(bootItems);
        }

        /// <summary>
        /// A failed store call is logged and yields an empty list, which callers treat as nothing
        /// stored.
        /// </summary>
        private List<long> GetItemIds(BootStoreLocation location)
        {
            var resp = StoreService.GetItems(new BootStoreGetClearItemsArgs { Location = location });

            if (resp.Response != EResponse.Success)
            {
                Log.Error(LogModule.Host, "BootScan: failed to get item ids for location " + location);
                return new List<long>();
            }

            return resp.ItemIds;
        }

        /// <summary>
        /// Returns how many optimized items were found out of step with the current system state;
        /// the caller uses a nonzero result to trigger a rescan. Either location being empty means
        /// no collisions.
        /// </summary>
        private uint ResolveCollisions(int sessionId)
        {
            var optimizedDbItemIds = GetItemIds(BootStoreLocation.Optimized);
            if (optimizedDbItemIds.Count == 0)
            {
                return 0;
            }

            var unoptimizedDbItemIds = GetItemIds(BootStoreLocation.Unoptimized);
            if (unoptimizedDbItemIds.Count == 0)
            {
                return 0;
            }

            // Unoptimized items are loaded once up front so each optimized item can be matched by
            // key without further store calls.
            var unoptimizedDbItems = new List<BootStoreItem>();

            foreach (var unoptimizedDbItemId in unoptimizedDbItemIds)
            {
                var resp = StoreService.GetItem(new BootStoreGetDeleteArgs { Location = BootStoreLocation.Unoptimized, ItemId = unoptimizedDbItemId });
                var unoptimizedDbItem = resp.Item;
                if (unoptimizedDbItem == null)
                {
                    continue;
                }

                unoptimizedDbItems.Add(unoptimizedDbItem);
            }

            uint changedCount = 0;
            foreach (var optimizedDbItemId in optimizedDbItemIds)
            {
                var resp = StoreService.GetItem(new BootStoreGetDeleteArgs { Location = BootStoreLocation.Optimized, ItemId = optimizedDbItemId });
                var optimizedDbItem = resp.Item;
                if (optimizedDbItem == null)
                {
                    continue;
                }

                // Unavailable optimized entries are never reconciled.
                if (optimizedDbItem.OptimizedState == BootStoreItemState.Unavailable)
                {
                    continue;
                }

                // A collision is a current item with the same key whose OriginalState differs from
                // the state optimization set. Example: optimized as Disabled but now found
                // Enabled.
                var unoptimizedDbItem = unoptimizedDbItems.FirstOrDefault(item => (item.Key == optimizedDbItem.Key) && item.OriginalState != optimizedDbItem.OptimizedState);
                if (unoptimizedDbItem == null)
                {
                    continue;
                }

                unoptimizedDbItem.IsChanged = true;
                var updArgs = new BootStoreAddUpdateArgs { Location = BootStoreLocation.Unoptimized, Item = unoptimizedDbItem };
                var updResp = StoreService.UpdateItem(updArgs);

                if (updResp.Response != EResponse.Success)
                {
                    Log.Error(LogModule.Host, $"Can't update BootStoreItem with id={unoptimizedDbItem.Id}");
                }

                // The states are swapped. With the example above, the record becomes OriginalState
                // Disabled and OptimizedState Enabled, so the current state becomes the optimized
                // target.
                optimizedDbItem.OriginalState = optimizedDbItem.OptimizedState;
                optimizedDbItem.OptimizedState = unoptimizedDbItem.OriginalState;

                var optimizeArgs = new BootApplyOptimizeItemArgs { Item = optimizedDbItem, SessionId = sessionId };
                var optimizeResp = BootApplyService.OptimizeItem(optimizeArgs);

                if (optimizeResp.Response != EResponse.Success)
                {
                    // Best effort to workaround problems with stale optimized entries.
                    // If we were able to update the original entry but the update failed,
                    // we probably have a stale optimized entry from another user.
                    // Try to update the optimized version instead.
                    Log.Info(LogModule.Host, "Try to fix optimized state in db");
                    unoptimizedDbItem.Id = optimizedDbItem.Id;
                    updArgs = new BootStoreAddUpdateArgs { Location = BootStoreLocation.Optimized, Item = unoptimizedDbItem };
                    updResp = StoreService.UpdateItem(updArgs);

                    if (updResp.Response != EResponse.Success)
                    {
                        Log.Error(LogModule.Host, $"Can't update BootStoreItem with id={unoptimizedDbItem.Id}");
                    }
                }

                // Counted even if OptimizeItem or the fallback update failed, so any attempted
                // reconciliation still forces the rescan.
                changedCount++;
            }

            return changedCount;
        }

        /// <summary>
        /// Used as the predicate for the safe counts. An item is safe when it is not excluded,
        /// passes the scan rules and is a safe boot item; without the AdvancedCleaner feature it
        /// must also be a free boot item.
        /// </summary>
        private bool IsSafeStartupItem(IStartupItemBase item)
        {
            var bootStoreItem = StartupItemBase.ToBootStoreItem(item);
            if (_exclusions.Match(bootStoreItem))
            {
                return false;
            }

            if (!ScanRules.Apply(bootStoreItem))
            {
                return false;
            }

            var fullCleaner = ServiceHelper.IsFeatureEnabled(LicenseFeature.AdvancedCleaner, Container);

            if (!fullCleaner)
            {
                return CleanerCommonUtils.IsSafeBootItem(bootStoreItem) && CleanerCommonUtils.IsFreeBootItem(bootStoreItem);
            }

            return CleanerCommonUtils.IsSafeBootItem(bootStoreItem);
        }

        private void ScanSystemForBootItems(int sessionId, bool forceProtection, bool resolveCollisions = true)
        {
            if (resolveCollisions)
            {
                if (RegistryBackend == null)
                {
                    Log.Error(LogModule.Host, "can't scan for boot items: RegistryBackend is null");
                    return;
                }

                // The registry value defaults to 1, so a missing value counts as guarding enabled.
                var bootOptimizerEnabled = RegistryBackend.ReadInteger(_bootOptimizerRegKey, "GuardOptimizedEntries", Convert.ToInt32("1")) == 1;
                var bootProtectIsAllowed = ServiceHelper.IsFeatureEnabled(LicenseFeature.BootOptimizer, Container);

                // Boot-watch scans use only the registry setting, while other scans also need the
                // BootOptimizer license. For example, a value of 1 without the license gives false
                // unless the scan came from boot watch. In the nested rescan the value is kept
                // from the outer call.
                _bootProtectEnabled = _fromBootWatch ? bootOptimizerEnabled : (bootOptimizerEnabled && bootProtectIsAllowed);
            }

            var totalSafeToOptimizeCount = 0;

            try
            {
                LoadExistingItemsFromStore();

                var backend = Container.Resolve<IBootScanBackend>();
                var fileItems = backend.GetFileStartup(sessionId);

                // Totals accumulate with +=. Analyze resets them to zero, and the total is reset
                // again before the nested rescan, so each entry is counted once.
                _totalToOptimizeCount += fileItems.Count;

                // The local running total starts at zero on every call; the outer scan publishes
                // it after each category so GetStatus shows progress.
                totalSafeToOptimizeCount += fileItems.Count(IsSafeStartupItem);

                if (resolveCollisions)
                {
                    _safeToOptimizeCount = totalSafeToOptimizeCount;
                }

                // Cancellation is checked only between categories, so a backend call in progress
                // finishes first; returning inside try still runs UnloadExistingItems.
                if (_canceled)
                {
                    return;
                }

                var regItems = backend.GetRegistryStartup(sessionId);

                _totalToOptimizeCount += regItems.Count;

                totalSafeToOptimizeCount += regItems.Count(IsSafeStartupItem);

                if (resolveCollisions)
                {
                    _safeToOptimizeCount = totalSafeToOptimizeCount;
                }

                if (_canceled)
                {
                    return;
                }

                var serviceItems = backend.GetServiceStartup(sessionId);

                _totalToOptimizeCount += serviceItems.Count;

                totalSafeToOptimizeCount += serviceItems.Count(IsSafeStartupItem);

                if (resolveCollisions)
                {
                    _safeToOptimizeCount = totalSafeToOptimizeCount;
                }

                if (_canceled)
                {
                    return;
                }

                var schedItems = backend.GetSchedulerStartup(sessionId);

                _totalToOptimizeCount += schedItems.Count;

                totalSafeToOptimizeCount += schedItems.Count(IsSafeStartupItem);

                if (resolveCollisions)
                {
                    _safeToOptimizeCount = totalSafeToOptimizeCount;
                }

                if (_canceled)
                {
                    return;
                }

                var fullCleaner = ServiceHelper.IsFeatureEnabled(LicenseFeature.AdvancedCleaner, Container);

                // Both branches store the same four lists; only the position of registry items
                // differs.
                if (fullCleaner)
                {
                    AddToStore<IRegistryStartupItem>(regItems);
                    AddToStore<IFileStartupItem>(fileItems);
                    AddToStore<IServiceStartupItem>(serviceItems);
                    AddToStore<ISchedulerStartupItem>(schedItems);
                }
                else
                {
                    AddToStore<IFileStartupItem>(fileItems);
                    AddToStore<IServiceStartupItem>(serviceItems);
                    AddToStore<ISchedulerStartupItem>(schedItems);

                    AddToStore<IRegistryStartupItem>(regItems);
                }
            }
            catch (Exception e)
            {
                // Errors are logged and end this scan; the commit, pruning and collision steps
                // below are skipped, and ScanThreadAction still closes the update.
                Log.Error(LogModule.Host, "Fatal scan error: " + e.Message);
                return;
            }
            finally
            {
                UnloadExistingItems();
            }

            if (!resolveCollisions)
            {
                // The nested rescan publishes its safe count only once it finishes, so status
                // keeps the outer count until then.
                _safeToOptimizeCount = totalSafeToOptimizeCount;
                return;
            }

            // Commits the update Analyze opened, so pruning and collision resolution read the
            // freshly stored items.
            StoreService.EndUpdate(new BootStoreBeginEndUpdateArgs { Location = BootStoreLocation.Unoptimized });

            RemoveAbsentOptimizedItemsFromStore();

            uint collisionsCount;
            // Either boot protection reapplies changes (forced or enabled) or collisions are
            // resolved directly; both report a changed count.
            if (_bootProtectEnabled || forceProtection)
            {
                Log.Info(LogModule.Host, "Reapply protected changes");
                var protectCmd = BootProtectService.Run(new BootProtectRunArgs { Force = forceProtection });
                collisionsCount = (uint)protectCmd.ChangedItemsCount;
            }
            else
            {
                Log.Info(LogModule.Host, "Resolve collisions");
                collisionsCount = ResolveCollisions(sessionId);
            }

            Log.Info(LogModule.Host, "Collisions found: " + collisionsCount);

            // Reopens the unoptimized update for the rescan and the flag reset; ScanThreadAction's
            // finally ends it.
            StoreService.BeginUpdate(new BootStoreBeginEndUpdateArgs { Location = BootStoreLocation.Unoptimized, CommitOnEndUpdate = true });

            if (collisionsCount > 0)
            {
                _totalToOptimizeCount = 0;
                ScanSystemForBootItems(sessionId, forceProtection, false);
            }

            // After a rescan this stores the nested scan's safe count.
            DbAccessHelper.WriteLongValue(DatabaseService, "CleanerStatistics", StatisticsServiceKey.LastSafeBootItems, _safeToOptimizeCount);

            // Runs only in the outer call, after the rescan has added its own entries.
            ResetNewOrChangedItems();
        }

        /// <summary>
        /// Clears the new and changed flags on queued items and writes each back to the unoptimized
        /// store, then empties the queue.
        /// </summary>
        private void ResetNewOrChangedItems()
        {
            if (!_newOrChangedItems.Any())
            {
                return;
            }

            foreach (var changedOrNewItem in _newOrChangedItems)
            {
                changedOrNewItem.IsChanged = false;
                changedOrNewItem.IsNew = false;
                StoreService.UpdateItem(new BootStoreAddUpdateArgs { Location = BootStoreLocation.Unoptimized, Item = changedOrNewItem });
            }
            _newOrChangedItems.Clear();
        }

        /// <summary>
        /// Exclusions and rules are loaded for the session before the scan because AddToStore and
        /// IsSafeStartupItem depend on them. Status messages are posted on separate tasks before
        /// and after.
        /// </summary>
        private void ScanThreadAction(int sessionId, bool forceProtection)
        {
            try
            {
                _exclusions.Init(Container);
                _exclusions.Load(sessionId);
                ScanRules.Load(sessionId);

                TaskFactory.Start("ACP-BootOptimizerAnalyze", () => AcpService.AddStatus("ok", StatusTexts.BootOptimizerAnalyze, true), null);
                ScanSystemForBootItems(sessionId, forceProtection);
                TaskFactory.Start("ACP-BootOptimizerAnalyzeDone", () => AcpService.AddStatus("ok", StatusTexts.BootOptimizerAnalyzeDone, true), null);

                _exclusions.Unload();
                ScanRules.Unload();
            }
            finally
            {
                StoreService.EndUpdate(new BootStoreBeginEndUpdateArgs { Location = BootStoreLocation.Unoptimized });
            }
        }

        #endregion


        /// <summary>
        /// Rejects the call if a scan thread is busy or BootAnalyzer is not licensed. It then
        /// zeroes the counters and opens the store update before starting the thread, and returns
        /// Success without waiting for the scan.
        /// </summary>
        public DefaultResponse Analyze(BootScanAnalyzeArgs args)
        {
            if (ScanIsBusy())
            {
                Log.Info(LogModule.Host, "Analyze: Busy");
                return new DefaultResponse { Response = EResponse.Busy };
            }

            if (!ServiceHelper.IsFeatureEnabled(LicenseFeature.BootAnalyzer, Container))
            {
                Log.Warning(LogModule.Host, "Analyze: Not allowed");
                return new DefaultResponse { Response = EResponse.NotAllowed };
            }

            _safeToOptimizeCount = 0;
            _totalToOptimizeCount = 0;

            // If the store cannot be locked no thread is started, and the counters stay at zero.
            var beginUpdateResp = StoreService.BeginUpdate(new BootStoreBeginEndUpdateArgs { Location = BootStoreLocation.Unoptimized, CommitOnEndUpdate = true });
            if (beginUpdateResp.Response != EResponse.Success)
            {
                Log.Warning(LogModule.Host, "Analyze: Cannot lock store");
                return new DefaultResponse { Response = EResponse.Failed };
            }

            Log.Info(LogModule.Host, "Analyze: Start");

            _canceled = false;
            _fromBootWatch = args.FromBootWatch;
            // The thread is named after this method; ScanIsBusy checks this field to report the
            // scan as running.
            _scanThread = TaskFactory.Start(MethodBase.GetCurrentMethod().Name, ThreadPriority.Normal, () => ScanThreadAction(args.SessionId, args.ForceProtection));
            Log.Verbose(LogModule.Host, "Analyze: Clearing users startup guard cache");
            // The cache is cleared while the scan thread may already be running.
            StartupGuardChangesCache.Clear(args.SessionId);

            return new DefaultResponse { Response = EResponse.Success };
        }

        /// <summary>
        /// Only sets the flag that the scan checks between categories; returns Failed when no scan
        /// is running or it was already canceled.
        /// </summary>
        public DefaultResponse Cancel()
        {
            if (ScanIsBusy() && !_canceled)
            {
                _canceled = true;
                Log.Info(LogModule.Host, "Cancel: Success");
                return new DefaultResponse { Response = EResponse.Success };
            }

            Log.Info(LogModule.Host, "Cancel: Not running / already canceled");

            return new DefaultResponse { Response = EResponse.Failed };
        }

        /// <summary>
        /// Reports Running while the scan thread is busy; the counts reflect progress so far or the
        /// last finished scan.
        /// </summary>
        public BootScanGetStatusResponse GetStatus()
        {
            var result = ScanIsBusy() ? EResponse.Running : EResponse.Idle;
            Log.Spam(LogModule.Host, "Boot Optimizer status: " + result);

            return new BootScanGetStatusResponse
            {
                Response = result,
                UnoptimizedTotalItemsCount = _totalToOptimizeCount,
                UnoptimizedSafeItemsCount = _safeToOptimizeCount
            };
        }
    }
}
