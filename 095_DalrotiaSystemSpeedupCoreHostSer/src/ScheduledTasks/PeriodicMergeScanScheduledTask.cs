/*
 * Runs a repeating background scan about every hour. The scan starts only when the machine is not
 * on battery and an active change watcher has counted at least 1000 changes. When either condition
 * fails, GetScannerStartArgs returns null, which makes the base Start skip the run.
 */
using System;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Microsoft.Practices.Unity;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Interface;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.ScheduledTasks
{
    public class PeriodicMergeScanScheduledTask : ScanScheduledTaskBase
    {
        private const int MergeScanNeededThreshold = 1000;
        private const int PeriodicIntervalHours = 1;

        public PeriodicMergeScanScheduledTask(IUnityContainer container) : base(container)
        {
            Container = container;
            Name = "PeriodicMergeScan";
            TaskType = ScheduledTaskType.Repeat;
            // The first run is always one hour after construction, whatever GetTaskPeriod later
            // returns for the period.
            FirstRunDateTime = DateTime.Now.AddHours(PeriodicIntervalHours); 
            Period = 60*GetTaskPeriod(PeriodicIntervalHours);
        }

        private bool MergeScanNeeded()
        {
            // The file watcher is checked first. If it is registered and active, its count alone
            // decides, even when it is below the threshold, and the registry watcher is not
            // consulted. The registry watcher counts only when the file watcher is absent or
            // inactive; with neither available, no scan is needed.
            if (Container.IsRegistered<ISystemChangesService>(WatcherType.File.ToString()) &&
                Container.Resolve<ISystemChangesService>(WatcherType.File.ToString()).Active())
            {
                return Container.Resolve<ISystemChangesService>(WatcherType.File.ToString()).CountChanges() >= MergeScanNeededThreshold;
            }
            if (Container.IsRegistered<ISystemChangesService>(WatcherType.Registry.ToString()) &&
                Container.Resolve<ISystemChangesService>(WatcherType.Registry.ToString()).Active())
            {
                return Container.Resolve<ISystemChangesService>(WatcherType.Registry.ToString()).CountChanges() >= MergeScanNeededThreshold;
            }
            return false;
        }

        private bool ComputerOnBattery()
        {
            return PowerApi.OnBattery();
        }

        protected override ScannerStartScanArgs GetScannerStartArgs()
        {
            // The battery test runs first, so watcher counts are not queried while on battery.
            if (ComputerOnBattery() || !MergeScanNeeded())
            {
                return null;
            }
            Log.Verbose(LogModule.HostSettings, "Performing scheduled periodic background merge scan");
            return new ScannerStartScanArgs
            {
                Priority = ScannerStartPriority.Background,
                SessionId = GuessActiveUserSessionId(),
                Type = ScannerStartType.PeriodicBackground,
                Force = false
            };
        }
    }
}
