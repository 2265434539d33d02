/*
 * Runs one scan for the cleaner chosen through SetCleaner and prints its progress to the console.
 * SetCleaner must come before the first Execute. Execute then resolves the console backend and the
 * scanner from the injected Container and starts the scan, taking the session, priority and mode
 * from the arguments. While the scanner reports Busy, it polls every 100 ms and writes a CSV line
 * whenever the totals change, then writes one final line. Cancel is forwarded to the scanner only
 * after resolution has succeeded.
 */
using System;
using System.Linq;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.DeviceOptimization.Scanner;
using Dalrotia.SystemSpeedup.Core.Host.Interfaces;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Practices.Unity;
using static System.StringComparer;
using static System.Threading.Thread;

namespace Dalrotia.SystemSpeedup.Core.DeviceOptimization.Command
{
    public class ScannerCommand : IDeviceOptimizationCommand
    {
        private IDeviceOptimizationBackend _deviceOptimizationBackend;
        private bool _initialized;
        /// <summary>
        /// Set by Unity property injection; it must be present before the first Execute.
        /// </summary>
        [Dependency]
        public IUnityContainer Container { get; set; }
        private IScannerServiceHost _scanner;

        /// <summary>
        /// Holds the enum's default value until SetCleaner is called, and Execute reads it only
        /// while not yet initialized.
        /// </summary>
        private CleanerName _cleanerName;

        public bool Execute(string[] args)
        {
            // Resolution happens once, so calling SetCleaner after a successful Execute no longer
            // changes which scanner is used.
            if (!_initialized)
                ResolveDependencies(_cleanerName);

            var sessionId = -1;
            // args[1] is the session id. A missing argument keeps -1, but a non-numeric one makes
            // TryParse store 0.
            int.TryParse((args.Length >= 2 ? args[1] : "-1"), out sessionId);

            var checkProcess = _scanner.StartScan(new ScannerStartScanArgs
            {
                SessionId = sessionId,
                Priority = GetPriorityFromArgs(args),
                Mode = args.Contains("/oneclickfix", OrdinalIgnoreCase) ? MasterScannerMode.OneClickFix : MasterScannerMode.Full
            });

            switch (checkProcess.Response)
            {
                case EResponse.ScanStarted:
                case EResponse.AlreadyStarted:
                    ScannerStatisticsResponse statisticsResponse = _scanner.GetStatistics();
                    // The -1 starting values make sure the first Busy poll always prints a line.
                    long totalFoundItems = -1, totalFoundSize = -1;

                    while (statisticsResponse.Response == EResponse.Busy)
                    {
                        Sleep(100);

                        statisticsResponse = _scanner.GetStatistics();

                        // When both totals match the last printed line, nothing is written for
                        // this poll.
                        if (statisticsResponse.TotalFoundItems == totalFoundItems &&
                            statisticsResponse.TotalFoundSize == totalFoundSize) continue;

                        WriteStatisticsToConsole(statisticsResponse);

                        totalFoundItems = statisticsResponse.TotalFoundItems;
                        totalFoundSize = statisticsResponse.TotalFoundSize;
                    }

                    // The statistics are fetched once more after the loop so the finished totals
                    // are always printed, even if they repeat the last line.
                    WriteStatisticsToConsole(_scanner.GetStatistics());
                    return true;
                case EResponse.Busy:
                case EResponse.Executing:
                    Log.Info(LogModule.DeviceOptimization, "Scan cannot be started - scanner is busy", EmitMixpanelEvent.False);
                    return false;
                case EResponse.InvalidArguments:
                    Log.Warning(LogModule.DeviceOptimization, "Scan cannot be started - invalid arguments or not supported");
                    return false;
                default:
                    Log.Error(LogModule.DeviceOptimization, "Scan cannot be started - unknown error");
                    return false;
            }
        }

        public bool SetCleaner(CleanerName cleanerName)
        {
            _cleanerName = cleanerName;
            return true;
        }

        private void WriteStatisticsToConsole(ScannerStatisticsResponse response)
        {
            // Writes one line in the form checkedItems,checkedSize,totalItems,totalSize.
            _deviceOptimizationBackend.WriteToConsoleOut(string.Join(",",
                response.CheckedFoundItems.ToString(),
                response.CheckedFoundSize.ToString(),
                response.TotalFoundItems.ToString(),
                response.TotalFoundSize.ToString())
            );
        }

        private bool ResolveDependencies(CleanerName cleanerName)
        {
            // The backend is registered under the cleaner name's string. This resolve sits outside
            // the try, so a failure here propagates to the caller of Execute.
            _deviceOptimizationBackend = Container.Resolve<IDeviceOptimizationBackend>(cleanerName.ToString());

            try
            {
                switch (cleanerName)
                {
                    case (CleanerName.Junk):
                        _scanner = Container.Resolve<JunkScanner>();
                        break;
                    case (CleanerName.Registry):
                        _scanner = Container.Resolve<RegistryScanner>();
                        break;
                    case (CleanerName.Privacy):
                        _scanner = Container.Resolve<PrivacyScanner>();
                        break;
                    case (CleanerName.Recycle):
                        _scanner = Container.Resolve<RecycleBinScanner>();
                        break;
                    case (CleanerName.Msi):
                        _scanner = Container.Resolve<MsiScanner>(); 
                        break;
                    default:
                        // An unsupported cleaner lands in the catch below, which logs it and
                        // returns false while leaving _initialized false.
                        throw new Exception(cleanerName.ToString());
                }

                _initialized = true;
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.DeviceOptimization, $"Cannot resolve scanner: {ex.Message}");
                return false;
            }
        }

        public void Cancel()
        {
            // Before a successful resolution there is no scanner, so there is nothing to cancel.
            if (!_initialized)
                return;

            _scanner.CancelScan();
        }

        private ScannerStartPriority GetPriorityFromArgs(string[] args)
        {
            ScannerStartPriority result = ScannerStartPriority.Normal;

            // "/lowPriority" wins when both priority flags are given; with neither, the priority
            // stays Normal.
            if (args.Contains("/lowPriority", OrdinalIgnoreCase))
                result = ScannerStartPriority.Lowest;
            else if (args.Contains("/highPriority", OrdinalIgnoreCase))
                result = ScannerStartPriority.Highest;

            return result;
        }
    }
}
