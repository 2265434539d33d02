/*
 * Coordinates one cleanup run. Start reads the selected item count and size from the result items
 * service, starts the repair service, and in Full mode also sends the checked safe boot items to
 * the boot apply service. Start refuses while _isBusy is set, and only GetStatus clears it, by
 * polling the repair and boot apply status. Callers must therefore poll GetStatus until it reports
 * Finished before they can start again. Progress averages the item and size percentages against
 * the totals captured at Start, and the result cache is invalidated when the repair finishes.
 */
using System.Collections.Generic;
using System.Linq;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Host.Services.Utilities;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Database;
using Microsoft.Practices.Unity;
using System;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Host.Interfaces;
using Dalrotia.Optimizer.Core.Host.Database;

namespace Dalrotia.Optimizer.Core.Host.Services
{
    public class HostMasterCleanerService : HostBaseService, IMasterCleanerServiceHost
    {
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

        /// <summary>
        /// These two values are captured at Start and used as denominators in GetProgress.
        /// </summary>
        private long _itemsToCleanup;
        private long _sizeToFree;
        private bool _optimizeBootItems;
        /// <summary>
        /// Set by Start when either the repair or the boot optimization started. Only GetStatus
        /// clears it.
        /// </summary>
        private bool _isBusy;

        public DefaultResponse Start(MasterServiceStartCleanArgs args)
        {
            Log.Verbose(LogModule.CoreServicesHost, "Got start clean command");
            if (_isBusy)
            {
                return new DefaultResponse
                {
                    Response = EResponse.ServiceWorking
                };
            }

            var checkedItems = ResultItemsService.GetSelectedInfo();
            _itemsToCleanup = checkedItems.ItemsCount;
            _sizeToFree = checkedItems.ItemsSize;
            _optimizeBootItems = false;
            
            // A zero or negative count fails before anything starts, and _isBusy stays unchanged.
            if (_itemsToCleanup <= 0)
            {
                Log.Error(LogModule.CoreServicesHost, "Can't start cleanup, since number of items to cleanup is <= 0");
                return new DefaultResponse
                {
                    Response = EResponse.Fail
                };
            }

            Log.Verbose(LogModule.CoreServicesHost, "Starting file/registry/database cleanup");
            var response = RepairService.StartRepair(new RepairStartRepairArgs
            {
                ScanWasCanceledBefore = false,
                OnRepairFinish =
                    (sender, eventArgs) =>
                    {
                        // Invalidates the cached result entries once the repair ends, so the next
                        // read reflects the removed items.
                        ResultItemsCache.InvalidateAllEntries(DatabaseService);
                    }
            });

            // Boot optimization is attempted whatever the repair response was.
            if (args.Mode == MasterScannerMode.Full)
            {
                _optimizeBootItems = OptimizeSafeBootItems(args.SessionId);
                if (_optimizeBootItems)
                {
                    Log.Verbose(LogModule.CoreServicesHost, "Starting boot items cleanup");
                }
            }

            // If the repair failed but boot optimization started, the service is marked busy while
            // the failing repair response is still returned.
            if (response.Response == EResponse.Success ||
                _optimizeBootItems)
            {
                _isBusy = true;
            }

            return response;
        }

        public DefaultResponse Cancel()
        {
            // The boot apply service is cancelled only if the last Start launched a boot
            // optimization. The repair cancel result is returned in every case.
            if (_optimizeBootItems)
            {
                BootApplyService.Cancel();
            }
            return RepairService.CancelRepair();
        }

        public MasterServiceStatusResponse<MasterCleanerStatistics> GetStatus()
        {
            var isBusy = false;
            var cleanerStatus = RepairService.GetStatus();
            long progress;

            // A finished repair, or a zero item count (which is also the case before any Start),
            // reports 100 percent.
            if (cleanerStatus.Response == EResponse.Finished ||
                _itemsToCleanup == 0)
            {
                progress = 100;
                isBusy = false;
                Log.Verbose(LogModule.CoreServicesHost, "GetStatus: Repair finished");
            }
            else
            {
                progress = GetProgress(cleanerStatus.TotalRepairedItems, cleanerStatus.TotalRepairedSize);
                isBusy = true;
                Log.Verbose(LogModule.CoreServicesHost, "Repair in progress");
            }

            if (_optimizeBootItems)
            {
                var bootApplyStatus = BootApplyService.GetStatus();
                var isApplyBusy = bootApplyStatus.Response != EResponse.Finished;
                Log.Verbose(LogModule.CoreServicesHost, isApplyBusy ? "GetStatus: Boot optimization in progress" : "GetStatus: Boot optimization finished");
                // Busy if either the repair or the boot apply has not finished.
                isBusy = isBusy ? true : isApplyBusy;
            }

            // This logs the value from the previous poll, which the next line replaces.
            Log.Info(LogModule.CoreServicesHost, $"GetStatus: IsBusy: {_isBusy}");

            _isBusy = isBusy;

            if (_isBusy == false)
            {
                Log.Info(LogModule.CoreServicesHost, $"GetStatus: Total cleaned: {cleanerStatus.TotalRepairedItems}, expected: {_itemsToCleanup}");
            }

            return new MasterServiceStatusResponse<MasterCleanerStatistics>
            {
                Response = _isBusy ? EResponse.ServiceInProgress : EResponse.Finished,
                Statistics = new MasterCleanerStatistics
                {
                    Progress = (int)progress,
                    Items = cleanerStatus.TotalRepairedItems,
                    Size = cleanerStatus.TotalRepairedSize
                }
            };
        }

        /// <summary>
        /// Integer math. For example, 50 of 200 items gives 25 and 3000 of 4000 bytes gives 75, so
        /// the result is (25 + 75) / 2 = 50. With _sizeToFree at 0, only the item percentage is
        /// used, and the result is capped at 100.
        /// </summary>
        private long GetProgress(long totalRepairedItems, long totalRepairedSize)
        {
            if (_itemsToCleanup == 0)
            {
                Log.Error(LogModule.CoreServicesHost, "GetProgress Error _itemsToCleanup = 0");
                return 0;
            }

            // Multiplying before dividing keeps whole-percent precision, so 1 of 3 gives 33 rather
            // than 0.
            var progressItems = (totalRepairedItems * 100) / _itemsToCleanup;
            long progress;
            long progressSize = 0;
            if (_sizeToFree == 0)
            {
                progress = progressItems;
            }
            else
            {
                progressSize = (totalRepairedSize*100)/_sizeToFree;
                progress = (progressItems + progressSize) / 2;
            }

            if (progress > 100)
            {
                progress = 100;
            }

            Log.Info(LogModule.CoreServicesHost, $"itemsProgress: {progressItems}, sizeProgress: {progressSize}, totalProgres = {progress}");
            return progress;
        }

        private bool OptimizeSafeBootItems(int sessionId)
        {
            // Reads the cached boot category entry under the same key pair that the scanner
            // service writes with AddCustomEntry after a Full scan.
            var optimizeSafeBootItems =
                ResultItemsCache.GetEntry(Container.Resolve<IDatabaseService>(), "STR_CAT_BOOT_ITEMS",
                    "STR_CAT_BOOT_ITEMS");

            // Boot items are optimized only when the cached boot category entry exists and its
            // Checked column holds "1".
            if (optimizeSafeBootItems == null
                || !optimizeSafeBootItems.ContainsKey(CleanerItemsCacheTableColumn.Checked.ToString())
                || optimizeSafeBootItems[CleanerItemsCacheTableColumn.Checked.ToString()] != "1")
            {
                Log.Verbose(LogModule.CoreServicesHost, "Optimizing of safe boot items is disabled");
                return false;
            }

            // An empty selection skips the boot apply call, so no boot cancel or status polling
            // happens for this run.
            var bootItemsToOptimize = GetSelectedSafeBootItems();
            if (!bootItemsToOptimize.Any())
            {
                Log.Verbose(LogModule.CoreServicesHost, "No safe boot items to optimize found");
                return false;
            }

            Log.Verbose(LogModule.CoreServicesHost,
                $"Found {bootItemsToOptimize.Count} safe boot items to optimize");

            // No restore point is requested for this optimization.
            var optimizeResponse = BootApplyService.Optimize(new BootApplyOptimizeArgs
            {
                SessionId = sessionId,
                CreateRestorePoint = false,
                RestorePointName = string.Empty,
                Items = bootItemsToOptimize,
                Mode = BootOptimizeMode.BootOptimize
            });

            // True only if the boot apply service accepted the request. That value then drives
            // Cancel and GetStatus.
            return optimizeResponse.Response == EResponse.Success;
        }

        /// <summary>
        /// Fetches every boot item id across all locations, then loads each item one by one. It
        /// keeps only items that are both checked and judged safe, with OptimizedState as the new
        /// state. A null id list yields an empty list.
        /// </summary>
        private List<BootApplyOptimizeItem> GetSelectedSafeBootItems()
        {
            var safeBootItems = new List<BootApplyOptimizeItem>();
            var bootItemsResponse = BootStoreService.GetItems(new BootStoreGetClearItemsArgs
            {
                Location = BootStoreLocation.All
            });

            if (bootItemsResponse.ItemIds == null)
            {
                return safeBootItems;
            }

            foreach (var itemId in bootItemsResponse.ItemIds)
            {
                var bootItemResponse = BootStoreService.GetItem(new BootStoreGetDeleteArgs
                {
                    Location = BootStoreLocation.All,
                    ItemId = itemId
                });

                if (!bootItemResponse.Item.IsChecked || !CleanerCommonUtils.IsSafeBootItem(bootItemResponse.Item))
                {
                    continue;
                }

                safeBootItems.Add(new BootApplyOptimizeItem
                {
                    Id = bootItemResponse.Item.Id,
                    NewState = bootItemResponse.Item.OptimizedState
                });
            }

            return safeBootItems;
        }
    }
}
