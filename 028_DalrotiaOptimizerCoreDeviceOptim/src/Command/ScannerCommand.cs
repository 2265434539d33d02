namespace Dalrotia.Optimizer.Core.DeviceOptimization.Command
{
    using System;
    using System.Linq;
    using System.Threading;

    using Dalrotia.Optimizer.Common.Tools;
    using Dalrotia.Optimizer.Core.Host.Interfaces;
    using Dalrotia.Optimizer.Core.Common.Library;
    using Dalrotia.Optimizer.Core.DeviceOptimization.Scanner;
    using Dalrotia.Optimizer.Core.Services.Interface;

    using Microsoft.Practices.Unity;

    /// <summary>
    /// Command to start the scanner
    /// </summary>
    public class ScannerCommand : IDeviceOptimizationCommand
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
        /// The scanner service
        /// </summary>
        private IScannerServiceHost _scanner;

        /// <summary>
        /// The cleaner whose scan to start
        /// </summary>
        private CleanerName _cleanerName;

        /// <summary>
        /// Gets or sets the container.
        /// </summary>
        /// <value>The container.</value>
        [Dependency]
        public IUnityContainer Container { get; set; }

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
                // SetCleaner must be called first. Otherwise _cleanerName keeps its default enum
                // value. The return value is ignored, so if resolving fails, the StartScan call
                // below throws.
                ResolveDependencies(_cleanerName);
            }

            var startResponse = _scanner.StartScan(
                new ScannerStartScanArgs
                {
                    SessionId = sessionId,
                    Priority = GetPriorityFromArgs(args),
                    Mode = args.Contains("/oneclickfix", StringComparer.OrdinalIgnoreCase) ? MasterScannerMode.OneClickFix : MasterScannerMode.Complete,
                });

            // Pending and Busy both mean a scan is already running. This is logged only to the log
            // file, not the console.
            if (startResponse.Response == EResponse.Pending || startResponse.Response == EResponse.Busy)
            {
                Log.Info(LogModule.DeviceOptimization, "Scan cannot be started - scanner is busy", false);
                return false;
            }

            if (startResponse.Response == EResponse.InvalidParameter)
            {
                Log.Error(LogModule.DeviceOptimization, "Scan cannot be started - invalid arguments");
                return false;
            }

            // Completed is accepted together with Successful, so a scan that finishes at once
            // still reaches the final statistics write.
            if (startResponse.Response != EResponse.Successful && startResponse.Response != EResponse.Completed)
            {
                Log.Error(LogModule.DeviceOptimization, "Scan cannot be started - unknown error");
                return false;
            }

            // read status from scanner as long as it's pending
            var stats = _scanner.GetStatistics();

            // The starting value of -1 can never match real counts, so the first polled statistics
            // are always printed.
            var cachedFoundItems = (long)-1;
            var cachedFoundSize = (long)-1;

            while (stats.Response == EResponse.Pending)
            {
                // wait for a bit so it doesn't flood the console
                Thread.Sleep(100);
                stats = _scanner.GetStatistics();

                // A line is printed only when the item or size totals change, so identical polls
                // produce no console output.
                if (stats.TotalFoundItems != cachedFoundItems || stats.TotalFoundSize != cachedFoundSize)
                {
                    WriteStatisticsToConsole(stats);

                    cachedFoundItems = stats.TotalFoundItems;
                    cachedFoundSize = stats.TotalFoundSize;
                }
            }

            // make sure last status is displayed because its possible the status from last while run will never show on console
            // if the scan has finished in between the loop tests above.
            var finalStatistics = _scanner.GetStatistics();
            WriteStatisticsToConsole(finalStatistics);

            return true;
        }

        /// <summary>
        /// Sets the cleaner.
        /// </summary>
        /// <param name="cleanerName">Name of the cleaner.</param>
        public bool SetCleaner(CleanerName cleanerName)
        {
            _cleanerName = cleanerName;
            return true;
        }

        /// <summary>
        /// Writes the statistics to console.
        /// </summary>
        /// <param name="response">The response.</param>
        private void WriteStatisticsToConsole(ScannerStatisticsResponse response)
        {
            // The same four-field format as the cleaner: checked items, checked size, total items,
            // total size.
            _deviceOptimizationBackend.WriteToConsoleOut(string.Join(",", new[] { response.CheckedFoundItems.ToString(), response.CheckedFoundSize.ToString(), response.TotalFoundItems.ToString(), response.TotalFoundSize.ToString() }));
        }

        /// <summary>
        /// Resolves the dependencies.
        /// </summary>
        /// <exception cref="System.Exception"></exception>
        private bool ResolveDependencies(CleanerName cleanerName)
        {
            // The backend is resolved by name outside the try, so a missing registration throws
            // out of Execute rather than being logged.
            _deviceOptimizationBackend = Container.Resolve<IDeviceOptimizationBackend>(cleanerName.ToString());

            try
            {
                switch (cleanerName)
                {
                    case CleanerName.Junk:
                        _scanner = Container.Resolve<JunkScanner>();
                        break;

                    case CleanerName.Registry:
                        _scanner = Container.Resolve<RegistryScanner>();
                        break;

                    case CleanerName.Privacy:
                        _scanner = Container.Resolve<PrivacyScanner>();
                        break;

                    case CleanerName.Recycle:
                        _scanner = Container.Resolve<RecycleBinScanner>();
                        break;

                    default:
                        {
                            // Any other cleaner name throws, and the catch below logs it, so
                            // _initialized stays false.
                            throw new Exception(cleanerName.ToString());
                        }
                }

                _initialized = true;
                return true;
            }
            catch (Exception e)
            {
                Log.Error(LogModule.DeviceOptimization, "Cannot resolve scanner: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Stops the command.
        /// </summary>
        public void Cancel()
        {
            // Before the scanner is resolved, there is nothing to cancel.
            if (!_initialized)
            {
                return;
            }

            _scanner.CancelScan();
        }

        /// <summary>
        /// Translates the commandline arguments to an enum.
        /// </summary>
        /// <param name="args">The args.</param>
        /// <returns></returns>
        private ScannerStartPriority GetPriorityFromArgs(string[] args)
        {
            var priority = ScannerStartPriority.Interactive;

            // Get the priority from the args
            if (args.Contains("/lowPriority", StringComparer.OrdinalIgnoreCase))
            {
                priority = ScannerStartPriority.Background;
            }
            else if (args.Contains("/highPriority", StringComparer.OrdinalIgnoreCase))
            {
                // The high priority flag maps to ReadOnly, not to a separate high level.
                priority = ScannerStartPriority.ReadOnly;
            }

            return priority;
        }
    }
}
