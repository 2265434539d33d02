namespace Dalrotia.Optimizer.Core.DeviceOptimization.Command
{
    using System;
    using System.Linq;
    using System.Threading;

    using Dalrotia.Optimizer.Common.Tools;
    using Dalrotia.Optimizer.Core.Host.Interfaces;
    using Dalrotia.Optimizer.Core.Services.Interface;

    using Microsoft.Practices.Unity;
    using Dalrotia.Optimizer.Core.Common.Library;

    /// <summary>
    /// Command to clean items
    /// </summary>
    public class CleanerCommand : IDeviceOptimizationCommand
    {
        /// <summary>
        /// The device optimization backend
        /// </summary>
        private IDeviceOptimizationBackend _deviceOptimizationBackend;

        /// <summary>
        /// Flag indicating that pertinent components are resolved.
        /// </summary>
        private bool _initialized;

        /// <summary>
        /// Flag indicating that the operation was canceled
        /// </summary>
        private bool _canceled;

        /// <summary>
        /// Gets or sets the container.
        /// </summary>
        /// <value>The container.</value>
        [Dependency]
        public IUnityContainer Container { get; set; }

        /// <summary>
        /// The cleaner service
        /// </summary>
        private IRepairServiceHost _cleaner;

        /// <summary>
        /// Executes the specified command.
        /// </summary>
        /// <param name="sessionId">The session id</param>
        /// <param name="args">The arguments.</param>
        /// <returns></returns>
        public bool Execute(int sessionId, string[] args)
        {
            if (!_initialized)
            {
                // If resolving fails, _cleaner stays null, and the call below throws inside the
                // try, so Execute returns false.
                ResolveDependencies();
            }

            _canceled = false;

            try
            {
                var startResponse = _cleaner.StartRepair(
                    new RepairStartRepairArgs
                        {
                            ScanWasCanceledBefore = args.Contains("/canceled", StringComparer.InvariantCultureIgnoreCase),
                        });

                if (startResponse.Response != EResponse.Successful)
                {
                    throw new Exception("Failed to start repair, response: " + startResponse.Response);
                }

                RepairStatusResponse status;

                // The loop body always runs at least once, so at least one status line is written
                // even when the repair finishes at once.
                do
                {
                    // wait for a bit so it doesn't flood the console
                    Thread.Sleep(300);
                    status = _cleaner.GetStatus();
                    Log.Info(LogModule.DeviceOptimization, String.Format("Total cleaned: " + status.TotalRepairedItems), false);
                    // The console line is four comma-separated values in this order: checked
                    // items, checked size, total repaired items, total repaired size.
                    _deviceOptimizationBackend.WriteToConsoleOut(string.Join(",", new[] { status.CheckedRepairItems.ToString(), status.CheckedRepairSize.ToString(), status.TotalRepairedItems.ToString(), status.TotalRepairedSize.ToString() }));
                }
                while (!_canceled && status.Response == EResponse.Pending);

                if (_canceled || status.Response != EResponse.Finished)
                {
                    throw new Exception("Repair did not complete, response: " + status.Response);
                }
            }
            catch (Exception e)
            {
                Log.Error(LogModule.DeviceOptimization, "Failed to clean items, error = " + e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Stops the command.
        /// </summary>
        public void Cancel()
        {
            if (!_initialized)
            {
                return;
            }

            // The flag is set before CancelRepair so that Execute's loop exits even if the repair
            // still reports Pending.
            _canceled = true;

            _cleaner.CancelRepair();
        }

        /// <summary>
        /// Sets the cleaner.
        /// </summary>
        /// <param name="cleanerName">Name of the cleaner.</param>
        public bool SetCleaner(CleanerName cleanerName)
        {
            // The cleaner does not depend on a cleaner name, so this method only reports success.
            return true;
        }

        /// <summary>
        /// Resolves the dependencies.
        /// </summary>
        private void ResolveDependencies()
        {
            try
            {
                _deviceOptimizationBackend = Container.Resolve<IDeviceOptimizationBackend>();
                _cleaner = Container.Resolve<Cleaner>();

                _initialized = true;
            }
            catch (Exception e)
            {
                Log.Error(LogModule.DeviceOptimization, "Cannot resolve cleaner: " + e.Message);
            }
        }
    }
}
