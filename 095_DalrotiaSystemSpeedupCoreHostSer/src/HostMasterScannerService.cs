/*
 * Runs one scan across every scanner registered in the container, plus the boot scan in
 * pre-optimization mode, and reports combined progress. Start clears the result tables and sends
 * the start commands on a background task. GetStatus polls each scanner and counts the finished
 * ones into a percentage. When all have finished, it launches a background rebuild of the results
 * cache and only moves to Finished after that thread ends. Cancel runs on its own task and waits
 * on _readyToCancel, which the start task sets, so cancel commands cannot overtake start commands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Host.Services.Utilities;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Microsoft.Practices.Unity;

#pragma warning disable 1591

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
	public class HostMasterScannerService : HostBaseService, IMasterScannerServiceHost
	{
		[Dependency]
		public IUnityContainer      Container                   { get; set; }
		
		[Dependency]
		public IDatabaseService     DatabaseService             { get; set; }
		
		[Dependency]
        public IBootScanServiceHost BootScan                    { get; set; }

        #region Scan cancellation
        //These events and variables are used to manage scan cancellation
        private readonly AutoResetEvent                                             _readyToCancel      = new AutoResetEvent(false);
        /// <summary>
        /// Filled on the first Start and reused by later scans, because Start only resolves
        /// scanners when this dictionary is empty.
        /// </summary>
        private readonly Dictionary<CleanerName, IScannerServiceHost>               _scanners           = new Dictionary<CleanerName, IScannerServiceHost>();

        /// <summary>
        /// Number of components that count toward progress: one per scanner, plus one for the boot
        /// scan in PreOptimization mode. It is reset to zero once the scan is marked Finished.
        /// </summary>
        private int                                                                 _numberOfScanners;

        private MasterScannerMode                                                   _scanMode;

        /// <summary>
        /// Latest UnoptimizedSafeItemsCount read from the boot scan in GetStatus; it is reported
        /// and also passed to the cache rebuild.
        /// </summary>
        private long                                                                _bootUnoptimizedItemsCount;

		#endregion

        #region Internal MasterScanner state
		/// <summary>
		/// Initial until the first Start; Starting while the start task sends commands; InProgress
		/// afterwards; Finished once every component and the cache rebuild are done, or when
		/// starting failed.
		/// </summary>
		private enum ScanState
		{
			Initial,
			Starting,
			InProgress,
			Finished
		}
		/// <summary>
		/// Stops a second Cancel call for the same scan from starting another cancel task; Start
		/// clears it.
		/// </summary>
		private bool                        _cancelling;
		/// <summary>
		/// Set by the cancel task after the cancel commands are sent, so a finished scan reports
		/// Canceled instead of Finished.
		/// </summary>
		private bool                        _canceled;
		private ScanState                   _state;
		private Thread                      _buildResultsCacheThread;
		/// <summary>
		/// Set when GetStatus launches the cache rebuild, so repeated polls do not start a second
		/// rebuild thread; ResultCacheIsReBuilding clears it once the thread is gone.
		/// </summary>
		private bool                        _rebuildingResultCache; 
        #endregion

        public HostMasterScannerService()
        {
        }

        /// <summary>
        /// This function will instantiate scanner clients only in case the Cleaner service is available
        /// </summary>
        private void InitializeScanners()
        {
            // Each enum value is tried, but only names registered in the container are resolved;
            // if none are registered, the dictionary stays empty and Start returns Error.
            foreach (CleanerName scannerName in Enum.GetValues(typeof(CleanerName)))
            {
                if (Container.IsRegistered<IScannerServiceHost>(scannerName.ToString()))
                {
                    _scanners.Add(scannerName, Container.Resolve<IScannerServiceHost>(scannerName.ToString()));
                }
            }
        }

        public DefaultResponse Start(MasterServiceStartScanArgs args)
        {
            // A new scan is refused while one is starting or running; Initial and Finished both
            // allow a restart.
            if (_state == ScanState.Starting || _state == ScanState.InProgress)
            {
                return new DefaultResponse { Response = EResponse.InvalidState };
            }

            _cancelling = false;

            //don't instantiate the scanners if there are already created ones that report progress
            if (!_scanners.Any())
            {
                InitializeScanners();
            }  

            // not able to initialize the scanner means that the Optmizer service is down
            if (!_scanners.Any())
            {
                Log.Error(LogModule.Default, "Failed to initialize scanners");
                return new DefaultResponse { Response = EResponse.Error };
            }

            _state                          = ScanState.Starting;
            _numberOfScanners               = 0;
            _scanMode                       = args.Mode;
            _rebuildingResultCache          = false;
            _bootUnoptimizedItemsCount      = 0;
            _canceled                       = false;
            _readyToCancel.Reset();

            // For example, three scanners in PreOptimization mode give 4, so the boot scan weighs
            // the same as one scanner in the progress percentage.
            _numberOfScanners               = _scanners.Count;
            if (_scanMode == MasterScannerMode.PreOptimization)
            {
                _numberOfScanners++;
            }

            // Start returns Success without waiting; a scanner that fails to start is only logged,
            // and the scan goes on with the rest.
            TaskFactory.Start("MasterServiceStartScan", () =>
            {
                try
                {
                    // The result tables are emptied before any scanner starts, so items from an
                    // earlier scan are not mixed into the new results.
                    DatabaseService.Clear("CleanerFileItems");
                    DatabaseService.Clear("CleanerRegistryItems");
                    DatabaseService.Clear("CleanerDatabaseItems");

                    foreach (var scanner in _scanners)
                    {
                        var response = scanner.Value.StartScan(new ScannerStartScanArgs
                        {
                            SessionId   = args.SessionId,
                            Priority    = ScannerStartPriority.Normal,
                            Mode        = args.Mode
                        });

                        if (response.Response != EResponse.Success)
                        {
                            Log.Error(LogModule.Default, String.Format("Can't start {0} scanner, error: {1}", scanner.Key, response.Response));
                        }
                    }

                    if (_scanMode == MasterScannerMode.PreOptimization)
                    {
                        BootScan.Analyze(new BootScanAnalyzeArgs { SessionId = args.SessionId });
                    }

                    _state = ScanState.InProgress;
                }
                catch (Exception e)
                {
                    Log.Error(LogModule.Default, "Unknown error starting scan: " + e.Message);
                    // The state is still Starting here, so Cancel goes ahead; its task blocks
                    // until the event is set below, then sends CancelScan to the scanners.
                    Cancel();
                    _state = ScanState.Finished;
                }

                // Set on both the success and the failure path, which releases a cancel task
                // waiting in Cancel; the event resets itself after releasing one waiter.
                _readyToCancel.Set();
            }, null);

            return new DefaultResponse { Response = EResponse.Success };
        }

		public DefaultResponse Cancel()
		{
			// The lock makes the check and the setting of _cancelling one step, so two concurrent
			// Cancel calls cannot both start a cancel task.
			lock (_readyToCancel)
			{
				// Nothing is running, or a cancel is already under way, so nothing is sent.
				if (_cancelling || _state == ScanState.Initial || _state == ScanState.Finished)
				{
					return new DefaultResponse();
				}

				_cancelling = true;
			}

			TaskFactory.Start("MasterServiceCancelScan", () =>
			{
                // if scanner is still starting-sending the Start command, wait for it to finish 
				_readyToCancel.WaitOne();

				try
				{
					foreach (var scanner in _scanners)
                    {
                        scanner.Value.CancelScan();
                    }
				}
				catch (Exception e)
				{
                    Log.Error(LogModule.Default, "Unknown error canceling scan: " + e.Message);
				}

				// Set even when a CancelScan call threw, so the scan still ends as Canceled.
				_canceled = true;
			}, null);

			return new DefaultResponse { Response = EResponse.Success };
		}

		public MasterServiceStatusResponse<MasterScannerStatistics> GetStatus()
		{
			try
			{
				// Before any scan, Success with zero progress is reported.
				if (_state == ScanState.Initial)
				{
					//Added to block client (NotifyObserver) to monitor progress of Scan operation 
													//if not scanning
					return new MasterServiceStatusResponse<MasterScannerStatistics>
					{
						Response = EResponse.Success,
						Statistics = new MasterScannerStatistics { 
                                                 Progress = 0, 
                                                 Statistics = new List<MasterScannerDetail>()
                                                 }
					};                     
				}

				// While start commands are still being sent, the scanners are not queried, and
				// InProgress with zero progress is returned.
				if (_state == ScanState.Starting)
				{
					return new MasterServiceStatusResponse<MasterScannerStatistics>
					{
						Response = EResponse.InProgress,
						Statistics = new MasterScannerStatistics
                                     { 
                                         Progress = 0, 
                                         Statistics = new List<MasterScannerDetail>() 
                                     }
					};
				}

				var finishedScanners                = 0;
				long foundItems                     = 0;
				long foundBackupFeatureItems        = 0;
				long foundSize                      = 0;

				foreach (var scanner in _scanners)
				{
					var response                    = scanner.Value.GetStatistics();

					if (response.Response == EResponse.Finished)
					{
						finishedScanners++;
					}

					// BackupSystem items are kept out of the cleaner total; sizes from every
					// scanner, backup included, go into foundSize.
					if (scanner.Key == CleanerName.BackupSystem)
					{
						foundBackupFeatureItems     = response.TotalFoundItems;
					}
					else
					{
						foundItems                  += response.TotalFoundItems;
					}

					foundSize                       += response.TotalFoundSize;
				}

				if (_scanMode == MasterScannerMode.PreOptimization)
				{
					var bootResponse                = BootScan.GetStatus();

					_bootUnoptimizedItemsCount      = bootResponse.UnoptimizedSafeItemsCount;

					if (bootResponse.Response == EResponse.Finished)
					{
						finishedScanners++;
					}
				}

                // Calculating the progress bar value
				var perc        = _numberOfScanners == 0 ? 100 : (100 * finishedScanners) / _numberOfScanners;

				// in case all the scanners have finished and we don't rebuild the results cache
				// we start to write the result cache
				if (finishedScanners == _numberOfScanners && !_rebuildingResultCache)
				{
					// The flag is raised before the thread starts, so polls made while it runs
					// skip this branch.
					_rebuildingResultCache = true;
					RebuildResultsCache();
				}


				// Uses greater-or-equal because the counter is zeroed after finishing. The scan
				// becomes Finished only when the rebuild thread has ended, and calling
				// ResultCacheIsReBuilding also clears the rebuild flag.
				if (finishedScanners >= _numberOfScanners && !ResultCacheIsReBuilding())
				{
					Log.Info(LogModule.Scanner, "Unoptimized startup entries: " + _bootUnoptimizedItemsCount);

					_state                  = ScanState.Finished;
					_numberOfScanners       = 0;
				}

				return new MasterServiceStatusResponse<MasterScannerStatistics>
				{
					Response         = _state == ScanState.InProgress ? EResponse.InProgress :
                                         (_canceled ? EResponse.Canceled : EResponse.Finished),

					Statistics       = new MasterScannerStatistics
					{
						Progress     = perc,
						Statistics   = new List<MasterScannerDetail>
						{
							new MasterScannerDetail { Scanner = MasterServiceScanner.BackUp,   Value = foundBackupFeatureItems },
							new MasterScannerDetail { Scanner = MasterServiceScanner.Cleaner,  Value = foundItems },
							new MasterScannerDetail { Scanner = MasterServiceScanner.PrivacyCleaner, Value = foundSize },
							new MasterScannerDetail { Scanner = MasterServiceScanner.BootSpeedup, Value = _bootUnoptimizedItemsCount }
						}
					}
				};
			}
			catch (Exception ex)
			{
                // An exception from any scanner or the boot scan returns Error with empty
                // statistics and leaves the state unchanged, so the next poll tries again.
                Log.Error(LogModule.Default, "Unknown error getting status: " + ex.Message);
				return new MasterServiceStatusResponse<MasterScannerStatistics>
				{
					Response = EResponse.Error,
					Statistics = new MasterScannerStatistics()
				};
			}
		}

        /// <summary>
        /// Rebuilds the results cache on a background thread
        /// </summary>
		void RebuildResultsCache()
		{
            // The thread handle is kept so that ResultCacheIsReBuilding can tell when the rebuild
            // has ended.
            _buildResultsCacheThread = TaskFactory.Start("BuildResultsCache", ThreadPriority.Normal, () =>
            {
                ResultItemsCache.Rebuild(DatabaseService);
                if (_scanMode == MasterScannerMode.PreOptimization)
                {
                    // Uses the boot count stored by the GetStatus call that launched this rebuild.
                    ResultItemsCache.UpdateBootItemsCategory(DatabaseService, _bootUnoptimizedItemsCount);
                }
            }, null);
		}


		/// <summary>
		/// Verify if build results cache thread is active
		/// </summary>
		/// <returns>True if is active, false if it finished</returns>
		bool ResultCacheIsReBuilding()
		{
			if (_buildResultsCacheThread != null)
			{
				// A busy thread keeps GetStatus from marking the scan Finished.
				if(CleanerCommonUtils.ThreadIsBusy(ref _buildResultsCacheThread))
				{
					return true;
				}
			}

			// There is no thread, or it has ended, so the rebuild flag is cleared.
			_rebuildingResultCache = false;

			return false;
		}


	}
}

#pragma warning restore 1591
