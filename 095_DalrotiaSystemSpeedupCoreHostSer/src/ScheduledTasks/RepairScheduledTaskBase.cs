/*
 * Provides the base for scheduled tasks that drive repair services. Start builds the list of
 * repair services once, asks the subclass for arguments, and sends them to each service. Stop
 * cancels every service and blocks until none reports Busy. IsRunning and Stop see no services
 * until the first Start has filled the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Interface;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.ScheduledTasks
{
    public abstract class RepairScheduledTaskBase : MaintenanceScheduledTaskBase
    {
        /// <summary>
        /// Null until the first Start, then reused, so registrations added to the container
        /// afterwards are not picked up.
        /// </summary>
        private List<IRepairServiceCommunication> _cleaners;

        public RepairScheduledTaskBase(IUnityContainer container) : base(container)
        {
        }

        public override void Start()
        {
            if (!IsEnabled())
            {
                return;
            }

            // Runs before the arguments are requested, so the list is filled even on runs the
            // subclass declines.
            InitializeCleaners();

            var args = GetRepairStartArgs();
            // A null result means the subclass chose not to repair this time.
            if (args == null)
            {
                return;
            }

            foreach (var cleaner in _cleaners)
            {
                cleaner.StartRepair(args);
            }
        }

        public override void Stop()
        {
            try
            {
                if (_cleaners == null || _cleaners.Count == 0)
                {
                    return;
                }

                foreach (var cleaner in _cleaners)
                {
                    cleaner.CancelRepair();
                }

                // Polls every 200 ms with no time limit until every cleaner stops reporting Busy.
                // Exceptions from cancelling or polling are logged rather than thrown.
                while (!_cleaners.All(cleaner => cleaner.GetStatus().Response != EResponse.Busy))
                {
                    System.Threading.Thread.Sleep(200);
                }
            }
            catch (Exception e)
            {
                Log.Error(LogModule.HostSettings, "Task stopping failed: " + e.Message);
            }
        }

        public override bool IsRunning()
        {
            if (_cleaners == null || _cleaners.Count == 0)
            {
                return false;
            }

            return _cleaners.Any(cleaner => cleaner.GetStatus().Response == EResponse.Busy);
        }

        protected abstract RepairStartRepairArgs GetRepairStartArgs();

        /// <summary>
        /// Only scanners that support cleaner mode and have a repair service registered under their
        /// name are included; other names are skipped.
        /// </summary>
        private void InitializeCleaners()
        {
            if (_cleaners == null)
            {
                _cleaners = new List<IRepairServiceCommunication>();
                foreach (
                    var cleaner in
                        GlobalDefinitions.SupportedScanners.Where(
                            scanner => scanner.SupportsMode(CleanerInfoSupportedModes.Cleaner)))
                {
                    if (Container.IsRegistered<IRepairServiceCommunication>(cleaner.Name))
                    {
                        _cleaners.Add(Container.Resolve<IRepairServiceCommunication>(cleaner.Name));
                    }
                }
            }
        }

        /// <summary>
        /// Repair may start only when no registered scanner service reports Busy, so it does not
        /// begin while a scan runs. With no registered scanners, All returns true.
        /// </summary>
        public override bool CanStart()
        {
            var scanners =
                GlobalDefinitions.SupportedScanners.Where(scanner => Container.IsRegistered<IScannerServiceCommunication>(scanner.Name))
                .Select(scanner => Container.Resolve<IScannerServiceCommunication>(scanner.Name))
                .ToList();
            
            return scanners.All(scanner => scanner.GetStatus().Response != EResponse.Busy);
        }
    }
}
