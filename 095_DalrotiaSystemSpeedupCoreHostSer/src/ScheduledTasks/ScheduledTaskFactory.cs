#region Using directives

using System;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Practices.Unity;

#endregion

namespace Dalrotia.SystemSpeedup.Core.Host.Services.ScheduledTasks
{
    /// <summary>
    /// Factory for creating scheduled tasks
    /// </summary>
    public class ScheduledTaskFactory
    {
        /// <summary>
        /// Creates a new scheduled task based on arguments
        /// </summary>
        /// <param name="args"></param>
        /// <param name="container"></param>
        /// <returns></returns>
        public static IScheduledTask Create(ScheduledTaskArgs args, IUnityContainer container = null)
        {
            switch (args.TaskId)
            {
                case ScheduledTaskId.MergeScan:
                    return new MergeScanScheduledTask
                    {
                        Container = container,
                        Name = ScheduledTaskId.MergeScan.ToString(),
                        TaskType = ScheduledTaskType.RunOnce,
                        FirstRunDateTime = args.FirstRunDateTime
                    };

                case ScheduledTaskId.PeriodicMergeScan:
                {
                    return new MergeScanScheduledTask
                    {
                        Container = container,
                        Name = ScheduledTaskId.PeriodicMergeScan.ToString(),
                        TaskType = ScheduledTaskType.Periodic,
                        Period = 60*24, // 1 day
                        FirstRunDateTime = DateTime.Now.AddSeconds(30)
                    };
                }

                case ScheduledTaskId.PeriodicMaintenance:
                {
                    var maintenanceTask = new NormalScanScheduledTask
                    {
                        Container = container,
                        Name = ScheduledTaskId.PeriodicMaintenance.ToString(),
                        TaskType = ScheduledTaskType.Periodic,
                        // 14 days
                        Period = 60*24*14, 
                        FirstRunDateTime = DateTime.Now.AddDays(14)
                    };
                    // Sets the next run from the task's own rules right away, so the fourteen-day
                    // start is in place before the task reaches a scheduler.
                    maintenanceTask.UpdateNextRunDateTime();
                    return maintenanceTask;
                }

#if HOST_BOOT_OPTIMIZER_SERVICE // the migration task needs the host BootOptimizerService, left out of the build
                case ScheduledTaskId.MigrateToMsconfigBootOptimizer:
                    return new MigrateToMsconfigScheduledTask
                    {
                        Container = container,
                        Name = ScheduledTaskId.MigrateToMsconfigBootOptimizer.ToString(),
                        TaskType = ScheduledTaskType.RunOnce,
                        FirstRunDateTime = DateTime.Now.AddSeconds(3),
                        SessionId = args.SessionId
                    };
#endif

                case ScheduledTaskId.PeriodicCheckForMaintenance:
                {
                    return new MaintenanceScheduledTask(container);
                }

                case ScheduledTaskId.BootOptimizerTick:
                    return new BootOptimizerTickScheduledTask
                    {
                        Container = container,
                        Name = ScheduledTaskId.BootOptimizerTick.ToString(),
                        TaskType = ScheduledTaskType.Periodic,
                        Period = 1,
                        FirstRunDateTime = DateTime.Now.AddSeconds(3),
                        SessionId = args.SessionId
                    };

                case ScheduledTaskId.DisableSilentMode:
                {
                    return new DisableSilentModeScheduledTask();
                }

                default:
                    // Any task id without a case here is rejected, so a new ScheduledTaskId value
                    // needs its own case.
                    throw new ArgumentOutOfRangeException("args.TaskId", args.TaskId, null);
            }
        }
    }
}
