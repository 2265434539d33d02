/*
 * Runs a defrag repair by count rather than by result rows. It reads the last scan's found-item
 * count from the CleanerStatistics table, then repeatedly passes that count to the one registered
 * defrag backend. Each non-negative value the backend returns is treated as the number of items
 * still remaining, and progress is RepairedFiles = CheckedFiles minus that remainder. The backend
 * is looked up in the container under the cleaner name. The base statistics update is extended to
 * add the repaired count to a defrag total.
 */
using System;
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
    public class DefragRepairService : RepairServiceBase
    {
        #region Constructor

        /// <summary>
        /// Sets the cleaner identity used as the backend key and in the statistics key names, plus
        /// the exclusion type and the license feature a repair needs.
        /// </summary>
        public DefragRepairService()
        {
            CleanerName = CleanerName.Defrag;
            ExclusionType = ExclusionType.File;
            ScanResultsTableName = "";
            RepairFeature = LicenseFeature.Repair_RepairOrQuarantine;
        }

        #endregion
        #region Over

        protected override void RegisterBackends(Dictionary<string, ICleanerBackend> backends)
        {
            // Dictionary.Add throws if this key is already present, so the backend is registered
            // once under the cleaner name.
            backends.Add(CleanerName.ToString(), Container.Resolve<ICleanerBackend>(CleanerName.ToString()));
        }

        protected override void Repair(RepairStartRepairArgs args)
        {
            long DefragLastScanCanceled = 0;
            try
            {
                // A stored value of 1 makes the pass start with zero checked files. Otherwise it
                // starts from the count the last scan found.
                DbAccessHelper.ReadLongValue(DatabaseService, "CleanerStatistics", "DefragLastScanCanceled", ref DefragLastScanCanceled);
                if (DefragLastScanCanceled == 1)
                {
                    CheckedFiles = 0;
                }
                else
                {
                    DbAccessHelper.ReadLongValue(DatabaseService, "CleanerStatistics", CleanerName.ToString() + StatisticsServiceKey.LastScanFoundItems, ref CheckedFiles);
                }
                if (CheckedFiles < 0)
                {
                    CheckedFiles = 0;
                }
                var empty = (CheckedFiles == 0);
                var toDo = 0L;

                RepairedFiles = 0;
                var sumRepaired = CheckedFiles;
                Log.Spam(LogModule.RepairBackend_Defrag, "RepairBackend.Repair: " + this.RepairedFiles + "," + this.CheckedFiles + "," + sumRepaired);
                // sumRepaired starts at the clamped count (zero or more), so the backend is called
                // at least once. The loop continues only on a non-negative result or -4; any other
                // negative value ends it.
                while (sumRepaired == -4L || sumRepaired >= 0)
                {
                    var repairBackends = GetRepairBackends();

                    // On cancel, a pass that never left the empty phase reports the largest
                    // remainder it saw as the checked count. The first backend's scan is then
                    // cancelled.
                    if (Canceled)
                    {
                        if (empty)
                        {
                            CheckedFiles = toDo;
                        }

                        var repairBackend = repairBackends.FirstOrDefault();
                        repairBackend.Value.CancelScan();
                        break;
                    }

                    var item = repairBackends.FirstOrDefault();
                    sumRepaired = item.Value.RepairItem(new DefragCleanerItem() { ItemCount = CheckedFiles });
                    Log.Spam(LogModule.RepairBackend_Defrag,
                             "RepairBackend.RepairItem: " + this.RepairedFiles + "," + this.CheckedFiles + "," + sumRepaired);
                    var defragWaitMode = false;
                    lock (StatisticsSync)
                    {
                        if (sumRepaired >= 0)
                        {
                            if (empty)
                            {
                                if (sumRepaired < toDo)
                                {
                                    empty = false;
                                    CheckedFiles = sumRepaired;
                                    Log.Info(LogModule.RepairBackend_Defrag, "Total defragmented files: " + CheckedFiles, true);
                                }
                                else
                                {
                                    toDo = sumRepaired;
                                }
                            }

                            if (!empty)
                            {
                                // Example: CheckedFiles 10 and a result of 3 give RepairedFiles 7.
                                RepairedFiles = CheckedFiles - sumRepaired;
                                defragWaitMode = true;
                            }
                        }
                        else
                        {
                            // A -3 result is logged as an error and ends the loop. A -4 result
                            // keeps looping after a pause.
                            if (sumRepaired == -3L)
                            {
                                Log.Error(LogModule.RepairBackend_Defrag, "Defrag repair error");
                            }
                            else if (sumRepaired == -4L)
                            {
                                defragWaitMode = true;
                            }
                        }
                    }
                    
                    // Pauses up to six times 250 ms (1.5 s) between backend calls. Sleeps are
                    // skipped once Canceled is set.
                    if (defragWaitMode)
                    {
                        //Defrag Wait Mode
                        for (int i = 0; i < 6; i++)
                        {
                            if (!Canceled)
                            {
                                System.Threading.Thread.Sleep(250);
                            }
                        }
                    }
                }

                Log.Info(LogModule.RepairBackend_Defrag, "RepairBackend.Repair DONE: " + this.RepairedFiles + "," + this.CheckedFiles + "," + sumRepaired, false);
            
                // After a final -1 or non-negative result with no cancel, a count mismatch is
                // resolved by treating every checked file as repaired.
                if (RepairedFiles != CheckedFiles)
                {
                    Log.Warning(LogModule.RepairBackend_Defrag, "Defrag repaired items statistics missmatch!");
                    if (sumRepaired == -1L || sumRepaired >= 0)
                    {
                        if (!Canceled)
                        {
                            RepairedFiles = CheckedFiles;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so a failed repair returns normally with
                // whatever counts were reached.
                Log.Error(LogModule.RepairBackend_Defrag, "Defrag repair error: " + ex.Message);
            }
        }

        protected override ICleanerItem OnCreateICleanerItem(DatabaseBackendExecuteResultItem item)
        {
            // The repair never reads result rows, so each row-based hook logs and throws if it is
            // called.
            Log.Error(LogModule.RepairBackend_Defrag, "OnCreateICleanerItem <" + this.GetType().Name + "> not supported!");
            throw new NotImplementedException();
        }

        protected override long OnGetItemSize(DatabaseBackendExecuteResultItem item)
        {
            Log.Error(LogModule.RepairBackend_Defrag, "OnGetItemSize <" + this.GetType().Name + "> not supported!");
            throw new NotImplementedException();
        }

        protected override void AdjustItem(DatabaseBackendExecuteResultItem item)
        {
            Log.Error(LogModule.RepairBackend_Defrag, "AdjustItem <" + this.GetType().Name + "> not supported!");
            throw new NotImplementedException();
        }

        protected override bool OnPrepareItem(DatabaseBackendExecuteResultItem item)
        {
            Log.Error(LogModule.RepairBackend_Defrag, "OnPrepareItem <" + this.GetType().Name + "> not supported!");
            throw new NotImplementedException();
        }

        protected override void UpdateStatistics()
        {
            // Adds this pass's RepairedFiles to the TotalDefragIssuesSolved total, on top of the
            // base statistics update.
            base.UpdateStatistics();

            //Update statistics: Defrag TotalDefragIssuesSolved
            DbAccessHelper.IncrementLongValue(DatabaseService, "CleanerStatistics", StatisticsServiceKey.TotalDefragIssuesSolved, RepairedFiles);
        }
        #endregion
    }
}
