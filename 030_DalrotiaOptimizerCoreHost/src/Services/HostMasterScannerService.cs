/*
 * Runs a scan across every cleaner scanner registered in the container, except the boot one, plus
 * a boot analysis in Full mode, and reports combined progress. Start moves the state to Starting,
 * then a background task clears three result tables, starts the scanners and sets InProgress.
 * GetStatus is polled: it counts finished scanners and sums their found totals. Once all have
 * finished, it launches a background rebuild of the result cache, and the state becomes Finished
 * only after that rebuild thread ends. Cancel stops the scanners and flags the run so that the
 * final response is Canceled.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Dalrotia.Optimizer.Common.Native.Structs;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Host.Services.Utilities;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Database;
using Dalrotia.Optimizer.Infrastructure.Exception;
using Microsoft.Practices.Unity;
using System;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Host.Interfaces;

namespace Dalrotia.Optimizer.Core.Host.Services
{


    public class HostMasterScannerService : HostBaseService, IMasterScannerServiceHost
    {

        [Dependency]
        public IUnityContainer Container { get; set; }

        [Dependency]
        public IDatabaseService DatabaseService { get; set; }

        [Dependency]
        public IBootScanServiceHost BootScan { get; set; }

        /// <summary>
        /// Filled lazily on the first Start and kept afterwards. There is at most one scanner per
        /// cleaner name.
        /// </summary>
        private readonly Dictionary<CleanerName, IScannerServiceHost> _scanners = new Dictionary<CleanerName, IScannerServiceHost>();

        /// <summary>
        /// The count of scanners, plus one for boot analysis in Full mode. It is the progress
        /// denominator and is set to 0 once the scan finishes.
        /// </summary>
        private int _numberOfScanners;
        private MasterScannerMode _scanMode;
        private long _bootUnoptimizedItemsCount;
        private bool _canceled;
        private ScanState _state = ScanState.Initial;
        /// <summary>
        /// Initial means no scan has run. Starting lasts until the background task has started
        /// every scanner.
        /// </summary>
        private enum ScanState
        {
            Initial,
            Starting,
            InProgress,
            Finished
        }
        private Thread _buildResultsCacheThread;
        /// <summary>
        /// Ensures RebuildResultsCache is launched once per scan. It is reset by Start and by
        /// ResultCacheIsReBuilding when the thread is not busy.
        /// </summary>
        private bool _rebuildingResultCache = false;

        /// <summary>
        /// Goes over every CleanerName value and resolves each one that has a named container
        /// registration. CleanerBoot is skipped because boot analysis goes through BootScan.
        /// </summary>
        private void InitializeScanners()
        {
            foreach (CleanerName scannerName in Enum.GetValues(typeof(CleanerName)))
            {
                if (scannerName == CleanerName.CleanerBoot
                    || Container.IsRegistered<IScannerServiceHost>(scannerName.ToString()) == false)
                {
                    continue;
                }

                _scanners.Add(scannerName, Container.Resolve<IScannerServiceHost>(scannerName.ToString()));
            }
        }

        public DefaultResponse Start(MasterServiceStartScanArgs args)
        {
            // A scan that is starting or running rejects a new Start. Finished and Initial both
            // allow one.
            if (_state == ScanState.Starting ||
                _state == ScanState.InProgress)
            {
                return new DefaultResponse
                {
                    Response = EResponse.ServiceWorking
                };
            }

            // initialize scanners
            if (_scanners.Any() == false)
            {
                InitializeScanners();
            }

            // fail if scanners were not initialized
            if (_scanners.Any() == false)
            {
                Log.Error(LogModule.Scanners, "Failed to initialize scanners");
                return new DefaultResponse
                {
                    Response = EResponse.Fail
                };
            }

            _state = ScanState.Starting;

            _numberOfScanners = 0;
            _scanMode = args.Mode;
            _rebuildingResultCache = false;
            _bootUnoptimizedItemsCount = 0;
            _canceled = false;

            // For example, three registered scanners in Full mode give 4.
            _numberOfScanners = _scanners.Count;
            if (_scanMode == MasterScannerMode.Full)
            {
                _numberOfScanners++;
            }

            // Start returns before this task runs. Until it sets InProgress, GetStatus reports in
            // progress at 0 percent. A scanner that fails to start is only logged and still counts
            // toward _numberOfScanners.
            TaskFactory.Start("MasterServiceStartScan", () =>
            {
                // Tables are cleared before the scanners start, so they hold only this run's
                // findings.
                DatabaseService.Clear("CleanerFileItems");
                DatabaseService.Clear("CleanerRegistryItems");
                DatabaseService.Clear("CleanerDatabaseItems");

                foreach (var scanner in _scanners)
                {
                    var response = scanner.Value.StartScan(new ScannerStartScanArgs
                    {
                        SessionId = args.SessionId,
                        Priority = ScannerStartPriority.Middle,
                        Mode = args.Mode
                    });
                    if (response.Response != EResponse.Success)
                    {
                        Log.Error(LogModule.Scanners, $"Can't start {scanner.Key} scanner, error: {response.Response}");
                    }
                }

                if (_scanMode == MasterScannerMode.Full)
                {
                    BootScan.Analyze(new BootScanAnalyzeArgs
                    {
                        SessionId = args.SessionId
                    });
                }

                _state = ScanState.InProgress;
            });


            // returned immediately, the scanning continues in background
            return new DefaultResponse
            {
                Response = EResponse.Success
            };
        }

        public DefaultResponse Cancel()
        {
            foreach (var scanner in _scanners)
            {
                scanner.Value.CancelScan();
            }

            // Only affects the final response code. The boot analysis is not cancelled here, and
            // Success is always returned.
            _canceled = true;

            return new DefaultResponse
            {
                Response = EResponse.Success
            };
        }

        public MasterServiceStatusResponse<MasterScannerStatistics> GetStatus()
        {
            // no scan was started yet
            if (_state == ScanState.Initial)
            {
                return new MasterServiceStatusResponse<MasterScannerStatistics>
                {
                    Response = EResponse.Success,
                    Statistics = new MasterScannerStatistics
                    {
                        Progress = 0,
                        Statistics = new List<MasterScannerDetail>()
                    }
                };
            }

            // if scan is starting, return InProgress and query again later
            if (_state == ScanState.Starting)
            {
                return new MasterServiceStatusResponse<MasterScannerStatistics>
                {
                    Response = EResponse.ServiceInProgress,
                    Statistics = new MasterScannerStatistics
                    {
                        Progress = 0,
                        Statistics = new List<MasterScannerDetail>()
                    }
                };

            }
            var finishedScanners = 0;
            long totalRegistryItems = 0;
            long totalDatabaseItems = 0;
            long totalBytes = 0;

            foreach (var scanner in _scanners)
            {
                var status = scanner.Value.GetStatistics();

                if (status.Response == EResponse.Finished)
                {
                    finishedScanners++;
                }

                // The database scanner's count is reported under Database, the other scanners'
                // counts are summed under Registry, and the sizes from every scanner are summed
                // under Files.
                if (scanner.Key == CleanerName.CleanerDatabase)
                {
                    totalDatabaseItems = status.TotalFoundItems;
                }
                else
                {
                    totalRegistryItems += status.TotalFoundItems;
                }
                
                totalBytes += status.TotalFoundSize;
            }

            if (_scanMode == MasterScannerMode.Full)
            {
                var bootStoreStats = BootScan.GetStatus();
                // Refreshed on every poll in Full mode, and read by the cache rebuild thread when
                // it runs.
                _bootUnoptimizedItemsCount = bootStoreStats.UnoptimizedSafeItemsCount;
                if (bootStoreStats.Response == EResponse.Finished)
                {
                    finishedScanners++;
                }
            }

            // For example, 3 of 4 finished gives 75. After completion the denominator is 0, so
            // later polls report 100.
            var progress = _numberOfScanners == 0 ? 100 : 100*finishedScanners/_numberOfScanners;

            // Equality with the flag clear starts the cache rebuild exactly once per scan.
            if (finishedScanners == _numberOfScanners &&
                !_rebuildingResultCache)
            {
                _rebuildingResultCache = true;
                RebuildResultsCache();
            }

            // The state becomes Finished only after the rebuild thread is no longer busy, so a
            // caller that sees Finished reads a rebuilt cache.
            if (finishedScanners >= _numberOfScanners &&
                !ResultCacheIsReBuilding())
            {
                Log.Info(LogModule.CoreServicesHost, $"Unoptimized startup entries: {_bootUnoptimizedItemsCount}");

                _state = ScanState.Finished;
                _numberOfScanners = 0;
            }

            return new MasterServiceStatusResponse<MasterScannerStatistics>
            {
                Response = _state == ScanState.InProgress
                        ? EResponse.ServiceInProgress
                        : _canceled ? EResponse.Canceled : EResponse.Finished,
                Statistics = new MasterScannerStatistics
                {
                    Progress = progress,
                    Statistics = new List<MasterScannerDetail>
                    {
                        new MasterScannerDetail
                        {
                            Scanner = MasterServiceScanner.Database,
                            Value = totalDatabaseItems
                        },
                        new MasterScannerDetail
                        {
                            Scanner = MasterServiceScanner.Registry,
                            Value = totalRegistryItems
                        },
                        new MasterScannerDetail
                        {
                            Scanner = MasterServiceScanner.Files,
                            Value = totalBytes
                        },
                        new MasterScannerDetail
                        {
                            Scanner = MasterServiceScanner.Boot,
                            Value = _bootUnoptimizedItemsCount
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Rebuilds the cache from the database on its own thread. In Full mode it also adds the
        /// boot category entry with the current unoptimized count, which the cleaner service later
        /// reads to decide whether to optimize boot items.
        /// </summary>
        private void RebuildResultsCache()
        {
            _buildResultsCacheThread = TaskFactory.Start("BuildResultsCache", ThreadPriority.Normal, () =>
            {
                ResultItemsCache.Rebuild(DatabaseService, false);
                if (_scanMode == MasterScannerMode.Full)
                {
                    ResultItemsCache.AddCustomEntry(
                        DatabaseService,
                        "STR_CAT_BOOT_ITEMS",
                        "STR_CAT_BOOT_ITEMS",
                        true,
                        _bootUnoptimizedItemsCount,
                        0,
                        "Startup", -1);
                }
            });
        }

        /// <summary>
        /// Returns true while the rebuild thread is busy. Otherwise, including when no thread has
        /// been started, it clears _rebuildingResultCache and returns false.
        /// </summary>
        private bool ResultCacheIsReBuilding()
        {
            if (_buildResultsCacheThread != null &&
                CleanerCommonUtils.ThreadIsBusy(ref _buildResultsCacheThread))
            {
                return true;
            }

            _rebuildingResultCache = false;
            return false;
        }
    }
}
