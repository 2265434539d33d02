/*
 * Coordinates one cleanup run across the repair and boot-optimization services. Start reads the
 * count and size of the selected result items and takes a registry snapshot. It then starts the
 * repair with that snapshot id and, in Auto mode, also starts optimizing checked safe boot items.
 * Cancel stops whichever of the two was started. GetStatus is polled; it combines repair progress
 * with the boot state and is the only place that clears _isBusy. After a run, a new Start
 * therefore returns EBusy until a GetStatus call sees both parts finished. The totals saved by
 * Start are the denominators in GetProgress.
 */
using System.Collections.Generic;
using System.Linq;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Host.Database;
using Dalrotia.SystemSpeedup.Core.Host.Services.Utilities;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public class HostMasterCleanerService : HostBaseService, IMasterCleanerServiceHost
    {
        /// <summary>
        /// Set by Start from the selected items. It stays 0 until the first Start, and GetStatus
        /// reports that state as finished at 100%.
        /// </summary>
        private long _itemsToCleanup;
        private long _sizeToFree;
        /// <summary>
        /// Reset by each Start that passes the busy check. It is set only when an Auto-mode run
        /// gets a successful Optimize response, and it decides whether Cancel and GetStatus consult
        /// the boot service.
        /// </summary>
        private bool _optimizeBootItems;
        private bool _isBusy;

        [Dependency]
        public IUnityContainer Container { get; set; }

        [Dependency]
        public IRepairServiceHost RepairService { get; set; }

        [Dependency]
        public IBootApplyServiceHost BootApplyService { get; set; }

        [Dependency]
        public IBootStoreServiceHost BootStoreService { get; set; }

        [Dependency]
        public IResultItemsServiceHost ResultItemsService { get; set; }

        [Dependency]
        public IDatabaseService DatabaseService { get; set; }

        [Dependency]
        public IRestoreServiceHost RestoreService { get; set; }

        public DefaultResponse Start(MasterServiceStartCleanArgs args)
        {
            Log.Verbose(LogModule.LogModuleMasterCleaner, "Got start clean command");
            if (_isBusy)
                return new DefaultResponse { Response = EResponse.EBusy };

            var selectedItemsInfo = ResultItemsService.GetSelectedInfo();
            _itemsToCleanup = selectedItemsInfo.ItemsCount;
            _sizeToFree = selectedItemsInfo.ItemsSize;
            _optimizeBootItems = false;

            // This is checked before the snapshot is made, so an empty selection creates no
            // restore point.
            if (_itemsToCleanup <= 0)
            {
                Log.Error(LogModule.LogModuleMasterCleaner,
                    "Can't start cleanup, since number of items to cleanup is <= 0");
                return new DefaultResponse { Response = EResponse.EFailure };
            }

            // Create restore point
            var restorePointAttempt = RestoreService.NewSnapshot(new RestoreNewSnapshotArgs { SessionId = args.SessionId, RestoreType = RestoreType.registry, Origin = args.Mode == MasterScannerMode.Auto ? ChangeOrigin.Scan : ChangeOrigin.User});

            Log.Verbose(LogModule.LogModuleMasterCleaner, "Starting file/registry/database cleanup");
            // The repair gets the snapshot id just taken. Auto runs record origin Scan and other
            // modes record User. When the repair finishes, every result-items cache entry is
            // invalidated.
            var result = RepairService.StartRepair(new RepairStartRepairArgs
            {
                ScanWasCanceledBefore = false,
                OnRepairFinish = (sender, eventArgs) =>
                {
                    ResultItemsCache.InvalidateAllEntries(DatabaseService);
                },
                SnapshotId = restorePointAttempt.SnapshotId
            });

            // Boot optimization is attempted in Auto mode even when the repair did not start
            // successfully.
            if (args.Mode == MasterScannerMode.Auto)
            {
                _optimizeBootItems = OptimizeSafeBootItems(args.SessionId);
                if (_optimizeBootItems)
                    Log.Verbose(LogModule.LogModuleMasterCleaner, "Starting boot items cleanup");
            }

            // The service turns busy if either part started, but only the repair response is
            // returned. A caller can therefore see a failure while boot optimization is running.
            if (result.Response == EResponse.ESuccess || _optimizeBootItems)
                _isBusy = true;

            return result;
        }

        public DefaultResponse Cancel()
        {
            // Boot cancel is sent only when the last Start launched it. The returned response is
            // the repair's cancel result alone.
            if (_optimizeBootItems)
                BootApplyService.Cancel();

            return RepairService.CancelRepair();
        }

        public MasterServiceStatusResponse<MasterCleanerStatistics> GetStatus()
        {
            var isBusy = false;

            var repairStatus = RepairService.GetStatus();
            long progress;
            // _itemsToCleanup is 0 before any Start, so a poll at that point reports 100% and not
            // busy without calling GetProgress.
            if (repairStatus.Response == EResponse.EFinished || _itemsToCleanup == 0)
            {
                progress = 100;
                isBusy = false;
                Log.Verbose(LogModule.LogModuleMasterCleaner, "GetStatus: Repair finished");
            }
            else
            {
                progress = GetProgress(repairStatus.TotalRepairedItems, repairStatus.TotalRepairedSize);
                isBusy = true;
                Log.Verbose(LogModule.LogModuleMasterCleaner, "Repair in progress");
            }

            if (_optimizeBootItems)
            {
                // Any boot status other than EFinished counts as still running.
                var bootIsBusy = !(BootApplyService.GetStatus().Response == EResponse.EFinished);
                Log.Verbose(LogModule.LogModuleMasterCleaner, bootIsBusy ? "GetStatus: Boot optimization in progress" : "GetStatus: Boot optimization finished");
                isBusy |= bootIsBusy;
            }

            // This logs the busy value from before this poll; the next line updates it.
            Log.Info(LogModule.LogModuleMasterCleaner, "GetStatus: IsBusy: " + _isBusy);
            _isBusy = isBusy;

            if (!_isBusy)
            {
                Log.Info(LogModule.LogModuleMasterCleaner, string.Format("GetStatus: Total cleaned: {0}, expected: {1}", repairStatus.TotalRepairedItems, _itemsToCleanup));
            }

            return new MasterServiceStatusResponse<MasterCleanerStatistics>
            {
                Response = _isBusy ? EResponse.EScan : EResponse.EFinished,
                Statistics = new MasterCleanerStatistics { Progress = (int)progress, Items = repairStatus.TotalRepairedItems, Size = repairStatus.TotalRepairedSize }
            };
        }

        private long GetProgress(long totalRepairedItems, long totalRepairedSize)
        {
            // Returning 0 here avoids dividing by zero below.
            if (_itemsToCleanup == 0)
            {
                Log.Error(LogModule.LogModuleMasterCleaner, "GetProgress Error _itemsToCleanup = 0");
                return 0;
            }

            // Items and size each give an integer percentage, and the two are averaged when a size
            // is known. Example: 30 of 60 items and 200 of 1000 bytes give 50 and 20, so 35. With
            // _sizeToFree at 0, only the 50 counts. Integer division truncates, so 1 of 3 items
            // gives 33.
            long itemsProgress = totalRepairedItems * 100 / _itemsToCleanup;
            long totalProgress;
            long sizeProgress = 0;

            if (_sizeToFree == 0)
            {
                totalProgress = itemsProgress;
            }
            else
            {
                sizeProgress = totalRepairedSize * 100 / _sizeToFree;
                totalProgress = (itemsProgress + sizeProgress) / 2;
            }

            // BUG 156425 fix: Because some repairer items are invalidated by another repair/fix, items to clean up may be bigger than repairer 
            // items count, that leads to a stucked % progress < 100. If the repairer finishes, the % progress should be 100 at the end.
            if (totalProgress > 100)
                totalProgress = 100;

            Log.Info(LogModule.LogModuleMasterCleaner, string.Format("itemsProgress: {0}, sizeProgress: {1}, totalProgres = {2}", itemsProgress, sizeProgress, totalProgress));

            return totalProgress;
        }

        /// <summary>
        /// Runs only when the boot-items category is checked in the cache (Checked "1", as its checkbox sets it); a
        /// missing entry or column disables it.
        /// </summary>
        private bool OptimizeSafeBootItems(int sessionId)
        {
            // The cache is read through an IDatabaseService resolved from the container, not
            // through the injected DatabaseService property.
            var cacheItem = ResultItemsCache.GetEntry(Container.Resolve<IDatabaseService>(), "STR_CAT_BOOT_ITEMS", "STR_CAT_BOOT_ITEMS");
            if (cacheItem == null || !cacheItem.ContainsKey(CleanerItemsCacheTableColumn.Checked.ToString())
                || cacheItem[CleanerItemsCacheTableColumn.Checked.ToString()] != "1")
            {
                Log.Verbose(LogModule.LogModuleMasterCleaner, "Optimizing of safe boot items is disabled");
                return false;
            }

            var selectedSafeBootItems = GetSelectedSafeBootItems();
            if (!selectedSafeBootItems.Any())
            {
                Log.Verbose(LogModule.LogModuleMasterCleaner, "No safe boot items to optimize found");
                return false;
            }

            Log.Verbose(LogModule.LogModuleMasterCleaner, string.Format("Found {0} safe boot items to optimize", selectedSafeBootItems.Count));

            // Items are optimized in Safe mode with no separate restore point. The method reports
            // true only when Optimize answers ESuccess.
            var result = BootApplyService.Optimize(new BootApplyOptimizeArgs
            {
                SessionId = sessionId,
                CreateRestorePoint = false,
                RestorePointName = string.Empty,
                Items = selectedSafeBootItems,
                Mode = BootOptimizeMode.Safe,
                Origin = ChangeOrigin.Scan
            });

            return result.Response == EResponse.ESuccess;
        }

        private List<BootApplyOptimizeItem> GetSelectedSafeBootItems()
        {
            // Lists item ids in the Cleaner location, then fetches each item in its own call. It
            // keeps the items that are checked and pass IsSafeBootItem, with OptimizedState as
            // their new state. A null id list gives an empty result, which makes
            // OptimizeSafeBootItems return false.
            var items = new List<BootApplyOptimizeItem>();

            var response = BootStoreService.GetItems(new BootStoreGetClearItemsArgs { Location = BootStoreLocation.Cleaner });
            if (response.ItemIds != null)
            {
                foreach (var id in response.ItemIds)
                {
                    var itemResponse = BootStoreService.GetItem(new BootStoreGetDeleteArgs { Location = BootStoreLocation.Cleaner, ItemId = id });
                    if (itemResponse.Item.IsChecked && CleanerCommonUtils.IsSafeBootItem(itemResponse.Item))
                        items.Add(new BootApplyOptimizeItem { Id = itemResponse.Item.Id, NewState = itemResponse.Item.OptimizedState });
                }
            }

            return items;
        }
    }
}
