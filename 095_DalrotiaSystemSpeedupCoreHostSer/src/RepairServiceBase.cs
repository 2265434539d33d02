/*
 * Base for cleaner services that repair previously found items on a background task, keeping
 * counters that callers poll and storing them afterwards. StartRepair resets the counters, starts
 * every registered backend with a timestamped backup path, then runs Repair on a task.
 * PrepareAndRepairItems and RepairItems walk the items and send each one to the backend named in
 * its row. Canceled is the shared stop flag checked between items, StatisticsSync guards the
 * counters read by GetStatus, and RepairThread doubles as the busy marker that IsBusy clears once
 * the task completes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Host.Database;
using Dalrotia.SystemSpeedup.Core.Host.Interfaces.Database;
using Dalrotia.SystemSpeedup.Core.Host.Services.Utilities;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Microsoft.Practices.Unity;
using System.Runtime;


namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public delegate void UnusedHandler();

    public abstract partial class RepairServiceBase : HostBaseService, IPotentiallyPersistent
    {
        #region Privates

        /// <summary>
        /// Builds CommonApplicationData\Dalrotia\SystemSpeedup\Backup\ plus BackupFilename with a
        /// local-time stamp before the extension. With the default Cleaner.bak the name becomes
        /// Cleaner-ddMMyyyyHHmmss.bak, filled in with the current time, so two starts within the
        /// same second get the same name.
        /// </summary>
        private string GetRepairBackupFilename()
        {
            string repairBackupPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                            @"\Dalrotia\SystemSpeedup\Backup\";
            string backupFileName = Path.GetFileNameWithoutExtension(this.BackupFilename) + "-" +
                                    DateTime.Now.ToLocalTime().ToString("ddMMyyyyHHmmss") +
                                    Path.GetExtension(this.BackupFilename);

            Log.Info(LogModule.CleanerService, "GetRepairBackupFilename: " + Path.Combine(repairBackupPath, backupFileName));
            return Path.Combine(repairBackupPath, backupFileName);
        }

        /// <summary>
        /// The log name is CleanerName followed by Cleaner- and the same ddMMyyyyHHmmss stamp,
        /// placed under the Logs folder.
        /// </summary>
        private string GetLogfileFilename()
        {
            string logpath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                            @"\Dalrotia\SystemSpeedup\Logs\";
            string filename = this.CleanerName + "Cleaner-" + DateTime.Now.ToLocalTime().ToString("ddMMyyyyHHmmss") + ".log";

            Log.Info(LogModule.CleanerService, "GetLogfileFilename: " + Path.Combine(logpath, filename));

            return Path.Combine(logpath, filename);
        }

        /// <summary>
        /// Waits at most one millisecond on the repair task. When the task has completed,
        /// RepairThread is cleared as a side effect, so this call also marks the service idle for
        /// later checks.
        /// </summary>
        private bool IsBusy()
        {
            bool isBusy = false;

            if (this.RepairThread != null)
            {
                if (this.RepairThread.Wait(1))
                {
                    this.RepairThread = null;
                }
                else
                {
                    isBusy = true;
                }
            }

            Log.Spam(LogModule.CleanerService, "IsBusy (Repair): <" + this.GetType().Name + "> " + isBusy);

            return isBusy;
        }

        /// <summary>
        /// Filled once, on first use, by the subclass's RegisterBackends and then reused.
        /// StartRepair, per-item dispatch and FinishRepair therefore all use the same backend
        /// objects.
        /// </summary>
        protected Dictionary<string, ICleanerBackend> GetRepairBackends()
        {
            if (_repairBackends == null)
            {
                _repairBackends = new Dictionary<string, ICleanerBackend>();
                this.RegisterBackends(_repairBackends);
            }

            return _repairBackends;
        }

        /// <summary>
        /// Writes five long values to the CleanerStatistics table, each keyed by CleanerName
        /// followed by a key suffix. Flags are stored as 1 or 0 and the timestamp as Unix time.
        /// </summary>
        protected virtual void UpdateStatistics()
        {
            string keyPrefix = this.CleanerName.ToString();

            // update expert mode
            DbAccessHelper.WriteLongValue(this.DatabaseService,
                                          "CleanerStatistics", keyPrefix + StatisticsServiceKey.ExpertModeFlag,
                                          this._expertMode ? 1 : 0);

            // update last repair date
            DbAccessHelper.WriteLongValue(this.DatabaseService,
                "CleanerStatistics", keyPrefix + StatisticsServiceKey.LastRepairTimestamp,
                TimestampHelper.DateTimeToUnixTimestamp(DateTime.Now));

            // update last repair canceled flag
            DbAccessHelper.WriteLongValue(this.DatabaseService,
                "CleanerStatistics", keyPrefix + StatisticsServiceKey.LastRepairCanceled,
                this.Canceled ? 1 : 0);

            // update last repaired items
            DbAccessHelper.WriteLongValue(this.DatabaseService,
                "CleanerStatistics", keyPrefix + StatisticsServiceKey.LastRepairRepairedItems,
                this.RepairedFiles);

            DbAccessHelper.WriteLongValue(this.DatabaseService,
                "CleanerStatistics", keyPrefix + StatisticsServiceKey.LastRepairRepairedSize,
                this.RepairedSize);
        }

        #endregion

        #region Overrides
        /// <summary>
        /// Chooses the backend whose registered name equals the row's Backend column. An unknown
        /// name falls back to the first entry the dictionary enumerates, and with no backends
        /// registered that fallback is null.
        /// </summary>
        private ICleanerBackend GetCleanerBackend(Infrastructure.Database.DatabaseBackendExecuteResultItem item)
        {
            string backend = item["Backend"];
            var repairBackends = this.GetRepairBackends();
            if (repairBackends.ContainsKey(backend) == false)
                return repairBackends.FirstOrDefault().Value;

            return repairBackends[backend];
        }


        private void RepairItems(DatabaseBackendExecuteResults dbItems)
        {
            Log.Verbose(LogModule.CleanerService, "RepairItems: " + dbItems.Count);

            foreach (var obj in dbItems)
            {
                // Cancellation is only seen between items; the item in progress always finishes.
                if (this.Canceled)
                    break;

                ICleanerItem cleanerItem = this.OnCreateICleanerItem(obj);

                string elementName = cleanerItem.Content.ToString();

                if (cleanerItem is ICleanerFileItem)
                    elementName = ((ICleanerFileItem)cleanerItem).FileName;

                Log.Verbose(LogModule.CleanerService, "Item repairing " + elementName + " " + cleanerItem.RuleCategory + " " +
                                                      cleanerItem.RuleSubcategory);

                var backend = this.GetCleanerBackend(obj);
                int result = backend.RepairItem(cleanerItem);

                if (result == 0)
                {
                    Log.Verbose(LogModule.CleanerService, "Item repaired");

                    this._logfile.LogItem(CleanerLogKind.Success, cleanerItem);
                }

                // Every item is counted and sized whether or not RepairItem returned 0; only a 0
                // result is written to the logfile as a success.
                long size = this.OnGetItemSize(obj);

                // update statistics
                lock (this.StatisticsSync)
                {
                    this.RepairedFiles++;
                    this.RepairedSize += size;
                }

                Log.Spam(LogModule.CleanerService, "Item removed and updated -> " + this.RepairedFiles + " " + this.RepairedSize);

                _repairedItems.Add(obj);
            }
        }

        /// <summary>
        /// Prepares every item first, then repairs in two passes: items for which OnPrepareItem
        /// returned true, then the rest. For example, with three rows where only the second
        /// prepares true, the second is repaired before the first and third. A cancel during
        /// preparation stops this loop, and RepairItems then breaks at its first check, so nothing
        /// more is repaired.
        /// </summary>
        private void PrepareAndRepairItems(DatabaseBackendExecuteResults items)
        {
            Log.Info(LogModule.CleanerService,
                     "PrepareAndRepairItems <" + this.GetType().Name + ">: " + items.Count);

            var itemsToRepair = new DatabaseBackendExecuteResults();
            var repairedItemsToRepair = new DatabaseBackendExecuteResults();

            foreach (var items_item in items)
            {
                if (this.Canceled)
                    break;

                // AdjustItem runs before OnPrepareItem so that preparation sees the adjusted row.
                this.AdjustItem(items_item);
                if (this.OnPrepareItem(items_item))
                    itemsToRepair.Add(items_item);
                else
                    repairedItemsToRepair.Add(items_item);
            }

            RepairItems(itemsToRepair);
            RepairItems(repairedItemsToRepair);

            itemsToRepair.Clear();
            repairedItemsToRepair.Clear();

            Log.Info(LogModule.CleanerService, "PrepareAndRepair <" + this.GetType().Name + "> done");
        }

        #endregion

        #region ICleanerService implementation

        public RepairStatusResponse GetStatus()
        {
            Log.Spam(LogModule.CleanerService,
                     "GetStatus: <" + this.GetType().Name + "> " + this.RepairedFiles + " " +
                     this.RepairedSize);

            var status = new RepairStatusResponse();
            
            // The counters are copied under StatisticsSync so all four values come from one
            // consistent moment.
            lock (this.StatisticsSync)
            {
                status.TotalRepairedItems = this.RepairedFiles;
                status.TotalRepairedSize = this.RepairedSize;
                status.CheckedRepairItems = this.CheckedFiles;
                status.CheckedRepairSize = this.CheckedSize;
            }

            // While the task runs, Abort signals that a cancel was requested and Correct that work
            // continues. Once idle, Done is returned and the cancel request is forgotten.
            if (IsBusy())
            {
                status.Response = this._cancelling ? EResponse.Abort: EResponse.Correct;                
            }
            else
            {
                _cancelling = false;
                status.Response = EResponse.Done;
            }

            return status;
        }


        protected RepairServiceBase()
        {
            ScanResultsTableName = "";
            BackupFilename = "Cleaner.bak";
            StatisticsSync = new object();
            Canceled = true;
            _logfile = new CleanerLogfile();
            _resultsCache = new CleanerResultsCache();
        }

        #endregion

        #region IPotentiallyPersistent implementation

        public event UnusedHandler OnUnused;

        #endregion

        #region Dependencies

        public ISettingsServiceHost SettingsService { get; set; }
        public ILicenseServiceHost LicenseService { get; set; }
        public IDatabaseService DatabaseService { get; set; }
        public IMixpanelServiceHost MixpanelService { get; set; }

        public IUnityContainer Container { get; set; }
        #endregion

        #region Private Methods

        /// <summary>
        /// Tells IAcpService only if one is registered in the container, then raises the caller's
        /// handler, if any, with this cleaner's name.
        /// </summary>
        private void NotifyRepairFinish(EventHandler<RepairedEventArgs> argsEventHandler)
        {
            if (this.Container.IsRegistered<IAcpService>())
            {
                Container.Resolve<IAcpService>().NotifyRepairFinished((IRepairServiceBase)this);
            }

            if (argsEventHandler != null)
            {
                argsEventHandler(this, new RepairedEventArgs { Cleaner = this.CleanerName });
            }
        }

        private void NotifyRepairStart()
        {
            if (this.Container.IsRegistered<IAcpService>())
            {
                Container.Resolve<IAcpService>().NotifyRepairStarted((IRepairServiceBase)this);
            }
        }
        #endregion

        #region RepairServiceBase implementation

        public DefaultResponse StartRepair(RepairStartRepairArgs args)
        {
            Log.Info(LogModule.CleanerService,
                     "StartRepair <" + this.GetType().Name + "> scancanceled: " + args.ScanWasCanceledBefore);

            // A start is refused while the previous task is still running: Abort if that run is
            // being cancelled, Busy otherwise.
            if (IsBusy())
            {
                return _cancelling
                           ? new DefaultResponse { Response = EResponse.Abort }
                           : new DefaultResponse { Response = EResponse.Busy };
            }

            if (!Utilities.ServiceHelper.IsOptimizationAllowed(this.RepairFeature, Container))
            {
                return new DefaultResponse {Response = EResponse.Unlicensed};
            }


            _cancelling = false;

            // reset counting
            this.RepairedFiles = 0;
            this.RepairedSize = 0;
            this.CheckedFiles = 0;
            this.CheckedSize = 0;

            this.Canceled = false;

            var repairBackupFilename = GetRepairBackupFilename();

            // Select is lazy and Any stops at the first nonzero result, so backends after a
            // failing one are never started. The call then returns Exception without starting the
            // task, leaving Canceled false.
            if (this.GetRepairBackends().Values.Select((repairBackend => repairBackend.StartRepair(repairBackupFilename))).Any(result => result != 0))            
            {
                return new DefaultResponse { Response = EResponse.Exception };
            }

            this.RepairThread = TaskFactory.Start("StartRepair",
                             () =>
                             {
                                 this.NotifyRepairStart();

                                 try
                                 {
                                     // Call repair
                                     this.Repair(args);

                                     Log.Info(LogModule.CleanerService, "FinishRepair <" + this.GetType().Name + ">");

                                     // close all backends
                                     foreach (var backend in this.GetRepairBackends().Values)
                                     {
                                         // finish operations in all backends
                                         backend.FinishRepair();
                                     }

                                     // This must be set before UpdateStatistics, which stores it
                                     // as the expert mode flag. Both ExpertMode and Recommended
                                     // count as expert.
                                     this._expertMode = (args.ItemsToRepair == RepairItemsToRepair.ExpertMode ||
                                                         args.ItemsToRepair == RepairItemsToRepair.Recommended);

                                     // update statistics
                                     this.UpdateStatistics();

                                     // rebuild cache
                                     this._resultsCache.Rebuild();
                                 }
                                 catch (Exception ex)
                                 {
                                     Log.Error(LogModule.CleanerService, "Repair thread error: " + ex.Message);
                                     Log.Error(LogModule.CleanerService, "Canceling repair because of unrecoverable errors");
                                     // Sets _cancelling and possibly Canceled, so status polls
                                     // while this task winds down can report Abort. On this path
                                     // the backends are not given FinishRepair and no statistics
                                     // are written.
                                     this.CancelRepair();
                                 }
                                 this._repairedItems = null;

                                 this.NotifyRepairFinish(args.OnRepairFinish);

                                 // RepairThread is cleared here and also by IsBusy once the task
                                 // completes. Either way, the next StartRepair is no longer
                                 // refused as busy.
                                 this.RepairThread = null;

                                 // OnUnused fires here only when no caller has marked the service
                                 // in use; otherwise MarkUnUsed raises it later.
                                 if (!this.InUse && this.OnUnused != null)
                                 {
                                     this.OnUnused();
                                 }                                 
                             });

            return new DefaultResponse { Response = EResponse.Ok };
        }

        public DefaultResponse CancelRepair()
        {
            var ret = new DefaultResponse();
            
            // This is set even when nothing runs, but StartRepair and GetStatus reset it once they
            // find the service idle.
            _cancelling = true;

            if (this.IsBusy())
            {
                Log.Info(LogModule.CleanerService, "CancelScan <" + this.GetType().Name + "> canceling");
                // This is only a flag: the item loops stop at their next check, and the task keeps
                // running until then.
                this.Canceled = true;
                ret.Response = EResponse.Abort;
            }
            else
            {
                Log.Warning(LogModule.CleanerService, "CancelScan <" + this.GetType().Name + "> not running");
                ret.Response = EResponse.Exception;
            }

            return ret;
        }

        public void MarkInUse()
        {
            this.InUse = true;
        }

        public void MarkUnUsed()
        {
            this.InUse = false;

            // Fires right away only when no repair is running; a running repair raises OnUnused
            // itself when it ends.
            if (!IsBusy() && this.OnUnused != null)
            {
                this.OnUnused();
            }
        }
        #endregion
    }
}
