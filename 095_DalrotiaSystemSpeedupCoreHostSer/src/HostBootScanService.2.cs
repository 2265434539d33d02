/*
 * Runs a boot-item scan on a worker thread and keeps the boot store's Desktop location (scanned
 * items) and Background location (optimized items) in step with it. Analyze checks that no scan is
 * running and that the Startup feature is licensed, locks the Desktop location and starts
 * ScanThreadAction, whose finally block always releases that lock. The helpers keep a snapshot of
 * earlier Desktop items in _storeExistingItems so that AddToStore can carry over the IsNew and
 * IsChanged flags and queue flagged items in _newOrChangedItems for ResetNewOrChangedItems.
 * RemoveAbsentOptimizedItemsFromStore and ResolveCollisions reconcile Background items with
 * Desktop items by Key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Host.Services.Backends;
using Dalrotia.SystemSpeedup.Core.Host.Services.Utilities;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Exception;
using Microsoft.Practices.Unity;
using TaskFactory=Dalrotia.SystemSpeedup.Core.Common.Library.TaskFactory;

namespace Dalrotia.SystemSpeedup.Core.Host.Services {
    public partial class HostBootScanService : HostBaseService {
        #region Properties

        /// <summary>
        /// Used both to initialise the exclusions and to check the Startup license feature in
        /// Analyze.
        /// </summary>
        public IUnityContainer Container { get; set; }

        public IBootStoreServiceHost StoreService { get; set; }

        public IAcpService AcpService { get; set; }

        public IBootScanRulesBackend ScanRules { get; set; }

        public IRegistryBackend RegistryBackend { get; set; }

        public IBootApplyServiceHost BootApplyService { get; set; }

        public IBootProtectServiceHost BootProtectService { get; set; }

        public IScheduledStartupBackend ScheduledStartupBackend { get; set; }

        #endregion

        /// <summary>
        /// The exclusions and the queue list exist from construction, so later methods use them
        /// without null checks; _storeExistingItems stays null until a snapshot is loaded.
        /// </summary>
        public HostBootScanService() {
            _exclusions = new BootOptimizerExclusions();
            _newOrChangedItems = new List<BootStoreItem>();
            _bootOptimizerRegKey = Path.Combine(GlobalDefinitions.SpeedupRegKey, "BootOptimizer");
        }

        #region Methods

        /// <summary>
        /// Analyze, Cancel and GetStatus all decide busy or idle from _scanThread alone, which the
        /// helper receives by reference.
        /// </summary>
        private bool ScanIsBusy() {
            var isBusy = CleanerCommonUtils.ThreadIsBusy(ref _scanThread);
            return isBusy;
        }

        /// <summary>
        /// Any earlier snapshot is dropped first. If listing fails or returns no ids, the snapshot
        /// stays null, and AddToStore then treats the scan as a first start.
        /// </summary>
        private void LoadExistingItemsFromStore() {
            UnloadExistingItems();

            var storeItemIdsResult = StoreService.GetItems(new BootStoreGetClearItemsArgs { Location = BootStoreLocation.Desktop });
            if (storeItemIdsResult.Response != EResponse.Ok || !storeItemIdsResult.ItemIds.Any()) {
                return;
            }

            // Capacity matches the id count, but the list can end up shorter because ids whose
            // item fails to load are skipped.
            _storeExistingItems = new List<BootStoreItem>(storeItemIdsResult.ItemIds.Count);
            foreach (var id in storeItemIdsResult.ItemIds) {
                var storeItemResult = StoreService.GetItem(new BootStoreGetDeleteArgs { Location = BootStoreLocation.Desktop, ItemId = id });
                if (storeItemResult.Response == EResponse.Ok && storeItemResult.Item != null) {
                    _storeExistingItems.Add(storeItemResult.Item);
                }
            }


            //The desktop items are cleared, their state is kept in _storeExistingItems

            StoreService.ClearItems(new BootStoreGetClearItemsArgs { Location = BootStoreLocation.Desktop });
        }

        /// <summary>
        /// Removes optimized items whose key is no longer among the desktop items.
        /// Removed items that are still pending optimization are handed back
        /// to the scheduled startup backend.
        /// </summary>
        private void RemoveAbsentOptimizedItemsFromStore() {
            // The keys of the current Desktop items form the set of keys to keep. A failed or
            // empty Desktop listing returns early, so an empty Desktop location never causes
            // Background items to be deleted.
            var valid = StoreService.GetItems(new BootStoreGetClearItemsArgs { Location = BootStoreLocation.Desktop });

            if (valid.Response != EResponse.Ok || !valid.ItemIds.Any()) {

                return;
            }
            var validItems = new List<string>(valid.ItemIds.Count);
            foreach (var id in valid.ItemIds) {

                var validItemRes = StoreService.GetItem(new BootStoreGetDeleteArgs { Location = BootStoreLocation.Desktop, ItemId = id });
                if (validItemRes.Response == EResponse.Ok && validItemRes.Item != null) {

                    validItems.Add(validItemRes.Item.Key);
                }
            }
            var backgroundItems = StoreService.GetItems(new BootStoreGetClearItemsArgs { Location = BootStoreLocation.Background });
            if (backgroundItems.Response == EResponse.Ok && backgroundItems.ItemIds.Any()) {
                // The Background batch is opened with CommitOnEndUpdate set to false, and the
                // finally block closes it even if a get or delete throws.
                StoreService.BeginUpdate(new BootStoreBeginEndUpdateArgs { Location = BootStoreLocation.Background, CommitOnEndUpdate = false});
                try {
                    foreach (var id in backgroundItems.ItemIds) {
                        var res = StoreService.GetItem(new BootStoreGetDeleteArgs { Location = BootStoreLocation.Background, ItemId = id });
                        // A Background item is deleted only when it loaded successfully and no
                        // Desktop key equals its Key.
                        if (res.Response == EResponse.Ok && res.Item != null && !validItems.Any(key => key.Equals(res.Item.Key))) {
                            Log.Verbose(LogModule.BootScanService, "Remove optimized but not found boot item: " + res.Item.Title);
                            StoreService.DeleteItem(new BootStoreGetDeleteArgs { Location = BootStoreLocation.Background, ItemId = id });
                            // A deleted item that is still pending optimization is converted to a
                            // startup item with OptimizedState Valid and CurrentState
                            // PendingOptimized, then passed to the scheduled startup backend.
                            if (res.Item.OptimizedState == BootStoreItemState.PendingOptimized) {
                                var bootwatchedOptimized = StartupItemBase.FromBootStoreItem(res.Item);
                                bootwatchedOptimized.OptimizedState = BootStoreItemState.Valid;
                                bootwatchedOptimized.CurrentState = BootStoreItemState.PendingOptimized;
                                ScheduledStartupBackend.Update(new List<IStartupItemBase> { bootwatchedOptimized });
                            }
                        }
                    }
                } finally {
                    StoreService.EndUpdate(new BootStoreBeginEndUpdateArgs { Location = BootStoreLocation.Background });
                }
            }
        }

        /// <summary>
        /// After this runs, AddToStore sees no snapshot and takes its first-start branch.
        /// </summary>
        private void UnloadExistingItems() {
            if (_storeExistingItems != null) {
                _storeExistingItems.Clear();
            }
            _storeExistingItems = null;
        }

        /// <summary>
        /// Example: the snapshot holds key A with IsChanged true. The scanned A copies IsChanged
        /// true and is queued, or replaces a queued entry with the same key. A scanned B with no
        /// match in the snapshot gets IsNew true.
        /// </summary>
        private void AddToStore(List<BootStoreItem> items) {
            //If there are items in the store, this is not the first start
            if (_storeExistingItems != null && _storeExistingItems.Any()) {
                //this is not the first time we start it
                foreach (var item in items) {
                    var storeExistingItem = _storeExistingItems.FirstOrDefault(it => it.Key.Equals(item.Key));
                    if (storeExistingItem != null) {
                        item.IsChanged = storeExistingItem.IsChanged;
                        item.IsNew = storeExistingItem.IsNew;

                        if (storeExistingItem.IsChanged || storeExistingItem.IsNew) {
                            var newOrChangedItem = _newOrChangedItems.FirstOrDefault(it => it.Key.Equals(storeExistingItem.Key));
                            if (newOrChangedItem == null) {
                                _newOrChangedItems.Add(item);
                            }
                            else {
                                // An item already queued is replaced by the scanned copy that is
                                // stored in the desktop location, so that ResetNewOrChangedItems
                                // updates the right record.
                                _newOrChangedItems[_newOrChangedItems.IndexOf(newOrChangedItem)] = item;
                            }
                        }
                    }
                    else {
                        item.IsNew = true;
                    }
                }
            }
            else {
                //in this case all items are actually new.
                foreach (var item in items) {
                    // With no snapshot, every scanned item is stored with IsNew false, so a first
                    // scan flags nothing as new.
                    item.IsNew = false;
                }
            }

            foreach (var item in items) {
                // Because of short-circuiting, ScanRules.Apply runs only for items that are not
                // excluded. Filtered items are not stored, although their flags have already been
                // set and they may already be queued.
                if (!_exclusions.Match(item) && ScanRules.Apply(item)) {
                    StoreService.AddItem(new BootStoreAddUpdateArgs { Location = BootStoreLocation.Desktop, Item = item });
                }
            }
        }

        /// <summary>
        /// An empty list returns early, so no snapshot comparison happens for it. Otherwise each
        /// startup item is converted to a store item and passed to the non-generic overload.
        /// </summary>
        private void AddToStore<T>(List<T> items) where T : IStartupItemBase {
            if (items.Count == 0) {
                return;
            }

            var storeItems = new List<BootStoreItem>(items.Count);
            storeItems.AddRange(items.Select(regItem => StartupItemBase.ToBootStoreItem(regItem)));
            AddToStore(storeItems);
        }

        /// <summary>
        /// A failed listing is logged and returns an empty list, so callers handle a failure like
        /// an empty location.
        /// </summary>
        private List<long> GetItemIds(BootStoreLocation location) {
            var itemsResult = StoreService.GetItems(new BootStoreGetClearItemsArgs { Location = location });
            if (itemsResult.Response != EResponse.Ok) {
                Log.Error(LogModule.BootScanService, "BootScan: failed to get item ids for location " + location);
                return new List<long>();
            }
            return itemsResult.ItemIds;
        }

        /// <summary>
        /// Returns how many Background items matched a Desktop item with the same Key but a
        /// different state. Example: the optimized item has OptimizedState Y and the Desktop item
        /// has OriginalState Z, with Z not equal to Y. The backup becomes OriginalState Y and
        /// OptimizedState Z, and is then sent to OptimizeItem.
        /// </summary>
        private uint ResolveCollisions(int sessionId) {
            //Get ids of Optimized items
            var optimizedIds = GetItemIds(BootStoreLocation.Background);
            // With no optimized items or no desktop items nothing can collide, so the count is 0.
            if (optimizedIds.Count == 0) {
                return 0;
            }

            //Get desktop items
            var desktopIds = GetItemIds(BootStoreLocation.Desktop);
            if (desktopIds.Count == 0) {
                return 0;
            }

            //Get data from desktop items
            var desktopItems = new List<BootStoreItem>();
            foreach (var id in desktopIds) {
                // The response code is not read here; only a null item is skipped.
                var item = StoreService.GetItem(new BootStoreGetDeleteArgs { Location = BootStoreLocation.Desktop, ItemId = id }).Item;
                if (item != null) {
                    desktopItems.Add(item);
                }
            }

            //Check if desktop items match to optimized items
            uint reverted = 0;
            foreach (var id in optimizedIds) {
                var optimizedItem = StoreService.GetItem(new BootStoreGetDeleteArgs { Location = BootStoreLocation.Background, ItemId = id }).Item;
                // Items in FailedRestore state are never reconsidered.
                if (optimizedItem == null || optimizedItem.OptimizedState == BootStoreItemState.FailedRestore) {
                    continue;
                }

                //Look for a desktop item with the same Key and OriginalState != optimizedItem.OptimizedState
                var match = desktopItems.FirstOrDefault(item => item.Key == optimizedItem.Key && item.OriginalState != optimizedItem.OptimizedState);
                if (match == null) {
                    continue;
                }

                //The backup in store holds a wrong original state -> repair it...
                optimizedItem.OriginalState = optimizedItem.OptimizedState;
                optimizedItem.OptimizedState = match.OriginalState;

                //And call the optimize function
                var res = BootApplyService.OptimizeItem(new BootApplyOptimizeItemArgs { Item = optimizedItem, SessionId = sessionId });
                //Check whether the function handled it without error
                if (res.Response != EResponse.Ok) {
                    //Otherwise correct the item back and update in store
                    match.Id = optimizedItem.Id;
                    // When optimizing fails, the Desktop record takes the optimized item's Id and
                    // overwrites the Background record.
                    var addResult = StoreService.UpdateItem(new BootStoreAddUpdateArgs { Location = BootStoreLocation.Background, Item = match });
                    if (addResult.Response != EResponse.Ok) {
                        Log.Error(LogModule.BootScanService, String.Format("Can't update BootStoreItem with id={0}", match.Id)); 
                    }
                }

                // Every matched item is counted, whether or not OptimizeItem succeeded.
                ++reverted;
            }

            return reverted;
        }

        /// <summary>
        /// Each queued item has both flags cleared and is written back to the Desktop location,
        /// then the queue is emptied so the same items are not reset twice.
        /// </summary>
        private void ResetNewOrChangedItems() {
            if (!_newOrChangedItems.Any()) {
                return;
            }

            foreach (var item in _newOrChangedItems) {
                item.IsChanged = false;
                item.IsNew = false;
                StoreService.UpdateItem(new BootStoreAddUpdateArgs { Location = BootStoreLocation.Desktop, Item = item });
            }

            _newOrChangedItems.Clear();
        }

        /// <summary>
        /// Runs on the scan thread. The exclusions must be initialised with the container before
        /// they load session data. If the scan throws, the unload calls are skipped, but the
        /// finally block still ends the Desktop update that Analyze began.
        /// </summary>
        private void ScanThreadAction(int sessionId) {
            try {

                _exclusions.Init(Container);
                _exclusions.Load(sessionId);
                ScanRules.Load(sessionId);

                // The ACP status updates run as separate tasks, so the scan does not wait for
                // them.
                TaskFactory.Start("ACP-BootOptimizerAnalyze", () => AcpService.AddStatus("ok", StatusTexts.STARTUP_OPTIMIZER_SCAN_START, true, 0L), null);

                ScanSystemForBootItems(sessionId, true);

                TaskFactory.Start("ACP-BootOptimizerAnalyzeDone", () => AcpService.AddStatus("ok", StatusTexts.STARTUP_OPTIMIZER_SCAN_END, true, 0L), null);

                _exclusions.Unload();
                ScanRules.Unload();
            }
            finally {
                StoreService.EndUpdate(new BootStoreBeginEndUpdateArgs { Location = BootStoreLocation.Desktop });
            }
        }

        #endregion

        #region IBootScanService Members

        /// <summary>
        /// The checks run in this order: busy, license, then store lock. If the lock fails, no
        /// thread starts and nothing needs releasing. On success this returns Ok at once while the
        /// scan continues in the background.
        /// </summary>
        public DefaultResponse Analyze(BootScanAnalyzeArgs args) {
            if (ScanIsBusy()) {
                Log.Info(LogModule.BootScanService, "Analyze: Busy", false);
                return new DefaultResponse { Response = EResponse.AnalyzeBusy };
            }

            if (!ServiceHelper.IsFeatureEnabled(LicenseFeature.Startup, Container)) {
                Log.Warning(LogModule.BootScanService, "Analyze: Not allowed");
                return new DefaultResponse { Response = EResponse.NotAllowed };
            }

            //First lock the store
            if (StoreService.BeginUpdate(new BootStoreBeginEndUpdateArgs { Location = BootStoreLocation.Desktop, CommitOnEndUpdate = true }).Response != EResponse.Ok) {
                Log.Warning(LogModule.BootScanService, "Analyze: Cannot lock store");
                return new DefaultResponse { Response = EResponse.GeneralError };
            }

            Log.Info(LogModule.BootScanService, "Analyze: Start", false);

            // The cancel flag is reset and FromBootWatch recorded before the thread starts, so the
            // new scan never sees values left from an earlier run.
            _canceled = false;
            _fromBootWatch = args.FromBootWatch;
            // The thread is named after the current method, Analyze, through reflection.
            _scanThread = TaskFactory.Start(MethodBase.GetCurrentMethod().Name, ThreadPriority.Normal, () => ScanThreadAction(args.SessionId), null);

            return new DefaultResponse { Response = EResponse.Ok };
        }

        public DefaultResponse Cancel() {
            // Cancel only sets a flag. A call while no scan runs, or a second call during the same
            // scan, returns GeneralError.
            if (!ScanIsBusy() || _canceled) {
                Log.Info(LogModule.BootScanService, "Cancel: Not running / already canceled", false);
                return new DefaultResponse { Response = EResponse.GeneralError };
            }

            _canceled = true;
            Log.Info(LogModule.BootScanService, "Cancel: Success", false);

            return new DefaultResponse { Response = EResponse.Ok };
        }

        public DefaultResponse GetStatus() {
            // The status reflects only whether the scan thread is busy.
            var result = ScanIsBusy() ? EResponse.BusyAndWorking : EResponse.NotWorking;

            Log.Spam(LogModule.BootScanService, "Boot Optimizer status: " + result);
            return new DefaultResponse { Response = result };
        }

        #endregion
    }
}
