/*
 * A periodic maintenance task that vacuums the database when its file grows past 100MB and no
 * scanner or repair service reports Busy. It first runs an hour after construction. While the
 * vacuum runs, every registered change watcher is locked so that changes caused by the shrink are
 * not acted on, and the watchers are unlocked in a finally block. Failures are logged, and
 * `_isRunning` covers the whole synchronous run.
 */
#region Using directives

using System;
using System.IO;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Microsoft.Practices.Unity;

#endregion

namespace Dalrotia.SystemSpeedup.Core.Host.Services.ScheduledTasks
{
    public class ShrinkDatabaseScheduledTask : MaintenanceScheduledTaskBase
    {
        /// <summary>
        /// 0x06400000 is 104,857,600 bytes, that is 100 × 1,048,576.
        /// </summary>
        private const long DbSizeShrinkThreshold = 0x06400000; // 100MB

        private const int PeriodicIntervalHours = 4;

        private const int FirstRunDelayHours = 1;
        
        /// <summary>
        /// Database service
        /// </summary>
        private IDatabaseService _databaseService;

        /// <summary>
        /// Still running flag
        /// </summary>
        private bool _isRunning;

        public ShrinkDatabaseScheduledTask(IUnityContainer container)
            : base(container)
        {
            Name = "ShrinkDatabase";
            TaskType = ScheduledTaskType.Periodic;
            FirstRunDateTime = DateTime.Now.AddHours(FirstRunDelayHours);
            // `Period` is `GetTaskPeriod`'s result times 60; the scheduler adds it as minutes
            // unless `PeriodInSec` is set, so a result of 4 would mean a run every 240 minutes.
            Period = 60*GetTaskPeriod(PeriodicIntervalHours);
        }

        /// <summary>
        /// Returns the size of SQLite database file in bytes
        /// </summary>
        private long GetDatabaseFileSize()
        {
            // A missing file reports size 0, which never exceeds the threshold, so no vacuum
            // happens.
            var fileName = _databaseService.DatabaseName();

            if (!File.Exists(fileName))
            {
                return 0;
            }

            var fileInfo = new FileInfo(fileName);
            return fileInfo.Length;
        }

        /// <summary>
        /// Check if any optimizer is running
        /// </summary>
        private bool IsOptimizerRunning()
        {
            // Each supported scanner name is checked as both a scanner service and a repair
            // service, and the check stops at the first one that reports Busy.
            foreach (var scanner in GlobalDefinitions.SupportedScanners)
            {
                // skip non-registered scanners (probably missing dlls)
                if (Container.IsRegistered<IScannerServiceCommunication>(scanner.Name)
                    && Container.Resolve<IScannerServiceCommunication>(scanner.Name).GetStatus().Response == EResponse.Busy)
                {
                    Log.Spam(LogModule.Host, String.Format("Scanner {0} is busy", scanner));
                    return true;
                }

                // skip non-registered repairs (probably missing dlls)
                if (Container.IsRegistered<IRepairServiceCommunication>(scanner.Name)
                    && Container.Resolve<IRepairServiceCommunication>(scanner.Name).GetStatus().Response == EResponse.Busy)
                {
                    Log.Spam(LogModule.Host, String.Format("Repair {0} is busy", scanner));
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Disable trigger actions for database watchers while shrinking
        /// </summary>
        private void LockUnlockWatcher(bool doLock)
        {
            // Disable watchers: do not act on changes because are caused by the shrinking process
            foreach (var watcherType in Enum.GetValues(typeof (WatcherType)))
            {
                // Watchers are looked up by their `WatcherType` name, and a type with no
                // registration is skipped.
                if (Container.IsRegistered<ISystemChangesService>(watcherType.ToString()))
                {
                    Log.Spam(LogModule.Host,
                             String.Format("Changing lock for watcher {0} to {1}", watcherType, doLock));
                    Container.Resolve<ISystemChangesService>(watcherType.ToString()).LockChanges(doLock);
                }
            }
        }

        /// <summary>
        /// Implements the shrink task.
        /// </summary>
        public override void Start()
        {
            // A disabled task returns before `_isRunning` is set, so `IsRunning` stays false.
            if (!IsEnabled())
            {
                return;
            }
             
            Log.Verbose(LogModule.Host, "ShrinkDatabaseScheduledTask.Start");
            // The flag is set before the try and cleared after the catch, so it reads true for the
            // whole run, even when an exception is logged.
            _isRunning = true;
            try
            {
                // A null container or no registered database service makes the run a no-op.
                if (Container != null
                    && Container.IsRegistered<IDatabaseService>())
                {
                    _databaseService = Container.Resolve<IDatabaseService>();

                    // Shrink database
                    Log.Verbose(LogModule.Host, "Checking if database shrinking is needed");
                    // While any optimizer is busy, this run skips the shrink; the next period
                    // checks again.
                    if (!IsOptimizerRunning())
                    {
                        if (GetDatabaseFileSize() > DbSizeShrinkThreshold)
                        {
                            // Unlocking sits in a finally block so the watchers are released even
                            // if `Vacuum` throws; the outer catch then logs that error.
                            LockUnlockWatcher(true);
                            try
                            {
                                Log.Verbose(LogModule.Host, "Shrinking database: start");
                                _databaseService.Vacuum();
                                Log.Verbose(LogModule.Host, "Shrinking database: done");
                            }
                            finally
                            {
                                LockUnlockWatcher(false);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Only the message is logged, and the task stays scheduled for its next period.
                Log.Error(LogModule.Host, "Database shrinking scheduled task failed: " + e.Message);
            }
            _isRunning = false;
        }

        /// <summary>
        /// Stop does nothing, so a vacuum already under way is not interrupted.
        /// </summary>
        public override void Stop()
        {
        }

        public override bool IsRunning()
        {
            return _isRunning;
        }
    }
}
