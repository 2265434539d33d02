/*
 * Runs a defragment-only pass on the system drive as a scanner and records how many items it
 * reported. StartScan refuses while busy, restores the last stored count, and starts the run only
 * when a scan is required and the licence feature is enabled. StartAnalysis then starts a
 * background poll task that reads the defragmenter status once a second and copies the first
 * drive's item count into _itemsFoundStatistics. When the run stops, the task writes every
 * statistic to the database and raises OnUnused if the service is not marked in use. While that
 * poll task exists, GetStatus and GetStatistics report Running even if the defragmenter itself has
 * already stopped.
 */
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Host.Database;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.Optimizer.Common.Tools;
using System;
using System.Linq;
using System.Management;
using System.Threading;
using Dalrotia.SystemSpeedup.Core.Host.Services.Utilities;
using Dalrotia.SystemSpeedup.Infrastructure.Exception;
using System.Threading.Tasks;
using System.Windows.Forms;
using Dalrotia.SystemSpeedup.Infrastructure.Common;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    /// <summary>
    /// Signature for OnUnused; it takes no arguments and returns nothing.
    /// </summary>
    public delegate void UnusedHandler();

    public partial class DefragScannerService : ScannerHostPipeService, IPotentiallyPersistent
    {
        #region fields

        /// <summary>
        /// Raised on the caller's thread by MarkUnUsed, and on the poll task's thread after a run's
        /// statistics are written, but there only if _inUse is false at that moment.
        /// </summary>
        public event UnusedHandler OnUnused;

        /// <summary>
        ///   Defragmenter service.
        /// </summary>
        public IDefragmenterServiceHost Defragmenter { get; set; }

        #endregion

        /// <summary>
        ///   Defrag scanner service constructor.
        /// </summary>
        public DefragScannerService()
        {
            // Starting value only; StartScan replaces it with GetScanMode() before each run, and
            // UpdateStatistics stores it as LastScanMode.
            _scanMode = 1;
            // StartScan checks this feature through ServiceHelper.IsFeatureEnabled; when it is
            // off, StartScan returns NotNeeded and no defrag starts.
            _analyseFeature = LicenseFeature.DefragmenterDefragmentation;

            // Name is the prefix of every statistics key read and written here, so changing it
            // moves the stored values to different keys.
            Name = "Defrag";
        }

        /// <summary>
        /// Checks if there is an ongoing scan.
        /// </summary>
        /// <returns>Ongoing scan.</returns>
        private bool IsBusy()
        {
            var status = Defragmenter.GetStatus();
            // && binds tighter than ||, so a live poll task alone means busy, while a running
            // defrag counts only when SpeedupModule requested it; a run started by another
            // requester does not block StartScan.
            return _pingTask != null || status.Response == EResponse.Running && status.Requester == DefragRequester.SpeedupModule;
        }

        #region Scanner interface

        public DefaultResponse CancelScan()
        {
            var response = new DefaultResponse();
            if (IsBusy())
            {
                // _canceled is cleared by StartScan, so repeated CancelScan calls send only one
                // Cancel to the defragmenter per run; the flag is also stored as LastScanCanceled.
                if (!_canceled)
                {
                    _canceled = true;
                    response = Defragmenter.Cancel(new CancelDefragmenterArgs { Requester = DefragRequester.SpeedupModule });
                }
                Log.Info(LogModule.DefragmenterEngine, "CancelScan <" + GetType().Name + "> stopping");
                // Overrides whatever Response the defragmenter's Cancel returned, so a cancel of a
                // busy scan always reports Ok, including a repeated call that sent nothing.
                response.Response = EResponse.Ok;
            }
            else
            {
                Log.Warning(LogModule.DefragmenterEngine, "CancelScan <" + GetType().Name + "> not running");
                response.Response = EResponse.Failed;
            }
            return response;
        }

        public ScannerStatisticsResponse GetStatistics(ScannerGetStatisticsArgs args)
        {
            var status = GetDefragmenterStatus();
            var response = new ScannerStatisticsResponse
            {
                Response = status.Response,
                CheckedFoundItems = 0,
                CheckedFoundSize = 0,
                TotalFoundItems = 0,
                TotalFoundSize = 0,
            };

            // Only the first drive is read, which matches the single system drive StartAnalysis
            // requests; with no drives, all counts stay 0 and _itemsFoundStatistics keeps its
            // previous value.
            if (status.Drives.Count > 0)
            {
                response.CheckedFoundItems = status.Drives.First().ItemsCount;
                // Checked and total counts are the same number, and both size fields stay 0.
                response.TotalFoundItems = response.CheckedFoundItems;

                // Side effect: the count reported here is the one UpdateStatistics later stores.
                _itemsFoundStatistics = response.TotalFoundItems;
            }

            // Covers the interval after the defrag stops but before the poll task has written
            // statistics and cleared _pingTask.
            if (IsBusy() && response.Response != EResponse.Running)
            {
                response.Response = EResponse.Running;
            }

            Log.Spam(LogModule.DefragmenterEngine, "GetStatistics: <" + GetType().Name + "> -> " +
                           response.TotalFoundItems);

            return response;
        }

        public DefaultResponse GetStatus()
        {
            var status = GetDefragmenterStatus();
            // Same Running override as GetStatistics, so both methods agree while the poll task is
            // alive.
            if (IsBusy() && status.Response != EResponse.Running)
            {
                status.Response = EResponse.Running;
            }
            Log.Spam(LogModule.DefragmenterEngine, "GetStatus: <" + GetType().Name + "> " +
                           status.Response);
            return status;
        }

        #endregion

        #region host scanner interface

        public void MarkInUse()
        {
            _inUse = true;
        }

        public void MarkUnUsed()
        {
            _inUse = false;
            if (OnUnused != null)
            {
                OnUnused();
            }
        }

        private void InitStatistics()
        {
            Log.Spam(LogModule.DefragmenterEngine, "InitStatistics: <" + GetType().Name + "> ");
            // Records the scan start as local time to the minute, in year-month-day T hour:minute
            // form, under General/LastScan.
            var lastScanArgs = new SettingsSetArgs
            {
                Section = "General",
                Key = "LastScan",
                Value = DateTime.Now.ToString("yyyy-MM-ddTHH:mm")
            };
            SettingsService.SetValue(lastScanArgs);
            // Resets the count so a new run starts from zero instead of the value LoadStatistics
            // restored.
            _itemsFoundStatistics = 0;
        }

        private void UpdateStatistics()
        {
            // Each value goes to the CleanerStatistics table under Name plus the key. Every item
            // counter below receives the same _itemsFoundStatistics value, and every size counter
            // receives 0.
            DbAccessHelper.WriteLongValue(DatabaseService, "CleanerStatistics", Name + StatisticsServiceKey.LastScanTimestamp, TimestampHelper.DateTimeToUnixTimestamp(DateTime.Now));
            DbAccessHelper.WriteLongValue(DatabaseService, "CleanerStatistics", Name + StatisticsServiceKey.LastScanCanceled, _canceled ? 1 : 0);
            DbAccessHelper.WriteLongValue(DatabaseService, "CleanerStatistics", Name + StatisticsServiceKey.LastScanMode, _scanMode);
            DbAccessHelper.WriteLongValue(DatabaseService, "CleanerStatistics", Name + StatisticsServiceKey.LastScanProduct, (Int64)ServiceHelper.GetProduct(LicenseService));
            DbAccessHelper.WriteLongValue(DatabaseService, "CleanerStatistics", Name + StatisticsServiceKey.LastScanTotalItems, _itemsFoundStatistics);
            DbAccessHelper.WriteLongValue(DatabaseService, "CleanerStatistics", Name + StatisticsServiceKey.LastScanTotalSize, 0);
            DbAccessHelper.WriteLongValue(DatabaseService, "CleanerStatistics", Name + StatisticsServiceKey.LastScanFoundItemsChecked, _itemsFoundStatistics);
            DbAccessHelper.WriteLongValue(DatabaseService, "CleanerStatistics", Name + StatisticsServiceKey.LastScanFoundSizeChecked, 0);
            DbAccessHelper.WriteLongValue(DatabaseService, "CleanerStatistics", Name + StatisticsServiceKey.LastScanFoundItems, _itemsFoundStatistics);
            DbAccessHelper.WriteLongValue(DatabaseService, "CleanerStatistics", Name + StatisticsServiceKey.LastScanFoundSize, 0);

            DbAccessHelper.WriteLongValue(DatabaseService, "CleanerStatistics", Name + StatisticsServiceKey.LastScanFoundItemsSafeChecked, _itemsFoundStatistics);
            DbAccessHelper.WriteLongValue(DatabaseService, "CleanerStatistics", Name + StatisticsServiceKey.LastScanFoundSizeSafeChecked, 0);
            DbAccessHelper.WriteLongValue(DatabaseService, "CleanerStatistics", Name + StatisticsServiceKey.LastScanFoundItemsSafe, _itemsFoundStatistics);
            DbAccessHelper.WriteLongValue(DatabaseService, "CleanerStatistics", Name + StatisticsServiceKey.LastScanFoundSizeSafe, 0);

            DbAccessHelper.WriteLongValue(DatabaseService, "CleanerStatistics", Name + StatisticsServiceKey.LastScanFoundItemsDefaultChecked, _itemsFoundStatistics);
            DbAccessHelper.WriteLongValue(DatabaseService, "CleanerStatistics", Name + StatisticsServiceKey.LastScanFoundSizeDefaultChecked, 0);
            DbAccessHelper.WriteLongValue(DatabaseService, "CleanerStatistics", Name + StatisticsServiceKey.LastScanFoundItemsDefault, _itemsFoundStatistics);
            DbAccessHelper.WriteLongValue(DatabaseService, "CleanerStatistics", Name + StatisticsServiceKey.LastScanFoundSizeDefault, 0);

            ServiceHelper.UpdateAmeStatus(Container, false);
        }

        private void LoadStatistics()
        {
            // Starts from 0; that value stands unless ReadLongValue assigns through the ref.
            _itemsFoundStatistics = 0;
            DbAccessHelper.ReadLongValue(DatabaseService, "CleanerStatistics", Name + StatisticsServiceKey.LastScanFoundItems, ref _itemsFoundStatistics);
        }

        private void StartAnalysis()
        {
            try
            {
                Log.Verbose(LogModule.DefragmenterEngine, "StartAnalysis: Init");
                InitStatistics();
                // Requests one drive, the system drive, in DefragOnly mode, tagged with the
                // SpeedupModule requester that IsBusy and CancelScan match on.
                Defragmenter.Start(new StartDefragmenterArgs
                {
                    Requester = DefragRequester.SpeedupModule,
                    Drives = new[]
                                                 {
                                                       new DefragmenterDrive
                                                           {
                                                               Drive = GlobalFunctions.GetSystemDrive(),
                                                               Mode = Common.Library.Defragmenter.DefragmenterMode.DefragOnly
                                                           }
                                                   }.ToList(),
                });
                var pingLock = new object();
                // pingLock is captured by the task, so the task's final `lock (pingLock) _pingTask
                // = null` waits until this assignment completes; without the lock, a task that
                // finished quickly could be overwritten by this assignment and leave IsBusy true
                // forever.
                lock (pingLock) _pingTask = Common.Library.TaskFactory.Start("ping", () =>
                {
                    var status = GetDefragmenterStatus();
                    // Polls once per second (1000 ms) until the status is no longer Running,
                    // whether the run finished, was cancelled or failed.
                    while (status.Response == EResponse.Running)
                    {
                        _itemsFoundStatistics = status.Drives.First().ItemsCount;
                        Thread.Sleep(1000);
                        status = GetDefragmenterStatus();
                    }
                    // Takes the final count once more so the last progress between polls is not
                    // lost.
                    if (status.Drives.Count > 0)
                    {
                        _itemsFoundStatistics = status.Drives.First().ItemsCount;
                    }
                    // Written once per run, after it ends, including cancelled runs, whose
                    // _canceled flag is stored with the rest.
                    UpdateStatistics();
                    if (!_inUse)
                    {
                        if (OnUnused != null)
                        {
                            OnUnused();
                        }
                    }
                    // Clearing _pingTask removes the first condition in IsBusy, so only now can a
                    // new StartScan proceed.
                    lock (pingLock) _pingTask = null;
                }, null);
                Log.Verbose(LogModule.DefragmenterEngine, "StartAnalysis: Defrag started");
            }
            catch (Exception e)
            {
                // If InitStatistics, Start or task creation throws, no poll task runs, so this
                // attempt writes no database statistics and raises no OnUnused; a Cancel is still
                // sent for SpeedupModule.
                Log.Error(LogModule.DefragmenterEngine, "StartAnalysis: Initializing defrag dll failed: " + e.Message);
                Defragmenter.Cancel(new CancelDefragmenterArgs { Requester = DefragRequester.SpeedupModule });
            }
        }

        public DefaultResponse StartScan(ScannerStartScanArgs args)
        {
            var response = new DefaultResponse { Response = EResponse.Ok };
            if (!IsBusy())
            {
                // Restores the last stored found-items count into _itemsFoundStatistics before the
                // decision, so it holds that value when no scan is started.
                LoadStatistics();
                if (IsScanRequired(args) && ServiceHelper.IsFeatureEnabled(_analyseFeature, Container))
                {
                    Log.Verbose(LogModule.DefragmenterEngine, "StartScan <" + GetType().Name + ">");
                    // Clears the cancel flag so CancelScan can send a cancel for this new run.
                    _canceled = false;
                    _scanMode = GetScanMode();

                    StartAnalysis();
                }
                else
                {
                    Log.Info(LogModule.DefragmenterEngine, "StartScan <" + GetType().Name + "> -> Not needed");
                    response.Response = EResponse.NotNeeded;
                }
            }
            else
            {
                Log.Info(LogModule.DefragmenterEngine,
                         "StartScan <" + GetType().Name + "> -> Busy");
                response.Response = EResponse.Busy;
            }
            return response;
        }

        #endregion
    }
}
