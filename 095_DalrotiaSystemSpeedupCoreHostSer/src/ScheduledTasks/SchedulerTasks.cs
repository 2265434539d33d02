/*
 * Adds four internal tasks to the scheduler service and then enables it: initial scan, periodic
 * merge scan, database shrink and maintenance. `RegisterTask` casts the resolved
 * `ISchedulerService` to `SchedulerService` to reach `LocalAddTask`, so any other registered
 * implementation makes the cast throw `InvalidCastException`.
 */
#region Using directives

using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Practices.Unity;

#endregion

namespace Dalrotia.SystemSpeedup.Core.Host.Services.ScheduledTasks
{
    public static class SchedulerTasks
    {
        /// <summary>
        /// Adds a Scheduler task
        /// </summary>
        /// <param name="container">The UnityContainer</param>
        /// <param name="task">Task to be added</param>
        private static void RegisterTask(IUnityContainer container, IScheduledTask task)
        {
            ((SchedulerService)container.Resolve<ISchedulerService>()).LocalAddTask(task);
        }

        /// <summary>
        /// Enable the scheduled tasks
        /// </summary>
        public static void EnableInternalTasks(IUnityContainer container)
        {
            RegisterTask(container, new InitialScanScheduledTask(container));
            RegisterTask(container, new PeriodicMergeScanScheduledTask(container));
            RegisterTask(container, new ShrinkDatabaseScheduledTask(container));
            RegisterTask(container, new MaintenanceScheduledTask(container));
            // `Enable` comes after all four tasks are registered, so the scheduler starts with the
            // full set.
            container.Resolve<ISchedulerService>().Enable();
        }
    }
}
