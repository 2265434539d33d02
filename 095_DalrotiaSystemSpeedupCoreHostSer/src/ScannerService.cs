/*
 * Runs one named cleaner's analysis as an external process and reports its progress. The
 * constructor fixes the cleaner, its lowercase name and the license feature that gates scanning.
 * Once the container is set, the matching IDeviceOptimizationBackend is resolved by the cleaner's
 * name. StartScan checks the license, resets four counters and launches the backend on a worker
 * thread. ProcessOnOutputDataReceived updates those counters from the process's comma-separated
 * output lines, and GetStatus and GetStatistics read them while the worker runs.
 */
using System.Diagnostics;
using System.Threading;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Host.Interfaces;
using Dalrotia.SystemSpeedup.Core.Host.Services.Utilities;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public class ScannerService : DeviceOptimizerServiceBase, IScannerServiceHost
    {
        /// <summary>
        /// License feature that must be enabled before StartScan launches anything. It is chosen
        /// per cleaner in Initialize.
        /// </summary>
        private LicenseFeature _analyseFeature;
        /// <summary>
        /// These counters are written by the output handler and read by GetStatistics. Each one is
        /// reset to 0 at the start of every scan.
        /// </summary>
        private long _scanFoundDefaultItemsCount;
        private long _scanFoundDefaultItemsSize;
        private long _scanAllItemsCount;
        private long _scanAllItemsSize;
        private CleanerName _cleanerName;
        private bool _initialized;

        [Dependency]
        public IStatisticsServiceHost StatisticsService { get; set; }

        public ScannerService(CleanerName cleaner)
        {
            Initialize(cleaner);
        }

        protected override void OnContainerSet()
        {
            // The backend registration is keyed by the enum name, for example "Junk" for
            // CleanerName.Junk.
            this.DeviceOptimizationBackend = this.Container.Resolve<IDeviceOptimizationBackend>(_cleanerName.ToString());
        }

        public DefaultResponse GetStatus()
        {
            Log.Spam(LogModule.Host, "GetStatus: <" + Name + "> " + IsBusy());

            // Running while the worker scans, else Finished: the clients (127) poll while ScanRunning, the master scan
            // counts Finished.
            return new DefaultResponse
            {
                Response = IsBusy() ? EResponse.Running : EResponse.Finished
            };
        }

        public ScannerStatisticsResponse GetStatistics()
        {
            Log.Spam(LogModule.Host, "GetStatistics: <" + Name + "> " + IsBusy());

            // "Checked" figures come from the first two output fields and "Total" figures from
            // fields three and four.
            return new ScannerStatisticsResponse
            {
                Response = IsBusy() ? EResponse.Running : EResponse.Finished,
                TotalFoundItems = _scanAllItemsCount,
                TotalFoundSize = _scanAllItemsSize,
                CheckedFoundItems = _scanFoundDefaultItemsCount,
                CheckedFoundSize = _scanFoundDefaultItemsSize,
            };
        }

        public DefaultResponse StartScan(ScannerStartScanArgs args)
        {
            Log.Info(LogModule.Host, "Got start scan command");
            var response = new DefaultResponse();

            // Always true after construction, because the constructor calls Initialize.
            if (!_initialized)
            {
                Log.Error(LogModule.Host, "ScannerService was not initialized");
                response.Response = EResponse.ServiceNotInitialized;

                return response;
            }

            if (!IsBusy())
            {
                var isAllowed = ServiceHelper.IsFeatureEnabled(_analyseFeature, Container);

                Log.Info(LogModule.Host, string.Format("AnalyseFeature is enabled: {0}", isAllowed));
                if (isAllowed)
                {
                    // Resets the counters before the thread starts, so statistics from a previous
                    // scan do not show during the new one.
                    _scanFoundDefaultItemsSize = 0;
                    _scanFoundDefaultItemsCount = 0;
                    _scanAllItemsCount = 0;
                    _scanAllItemsSize = 0;

                    Log.Info(LogModule.Host, "StartScan <" + Name + "> -> Start");
                    _scanThread = Core.Common.Library.TaskFactory.Start("ScanThread", ThreadPriority.Normal, () =>
                    {
                        // StartProcessAndWait blocks the worker thread until the external process
                        // ends, so IsBusy reports true while the process runs.
                        DeviceOptimizationBackend.StartProcessAndWait(CreateParams(args));
                    });

                    response.Response = EResponse.Success;
                }
                else
                {
                    Log.Info(LogModule.Host, "StartScan <" + Name + "> -> Not allowed / Scan not required");
                    // A disabled license is reported with the same code as an uninitialized
                    // service.
                    response.Response = EResponse.ServiceNotInitialized;
                }
            }
            else
            {
                Log.Info(LogModule.Host, "StartScan <" + Name + "> -> Busy");
                response.Response = EResponse.ServiceBusy;
            }

            return response;
        }

        /// <summary>
        /// Builds the process arguments. For example, Name "junkscanner", session 42, High priority
        /// and OneClick mode give "/junkscanner 42 /highPriority /oneclickfix". Any other priority
        /// value adds no switch.
        /// </summary>
        private string CreateParams(ScannerStartScanArgs args)
        {
            var result = $"/{Name} {args.SessionId}";

            switch (args.Priority)
            {
                case ScannerStartPriority.Low:
                    result += " /lowPriority";
                    break;
                case ScannerStartPriority.High:
                    result += " /highPriority";
                    break;
            }

            if (args.Mode == MasterScannerMode.OneClick)
            {
                result += " /oneclickfix";
            }

            return result;
        }

        protected override void ProcessOnOutputDataReceived(object sender, DataReceivedEventArgs dataReceivedEventArgs)
        {
            // Blank lines are ignored so they cannot reset the counters.
            if (string.IsNullOrWhiteSpace(dataReceivedEventArgs.Data))
            {
                return;
            }

            Log.Verbose(LogModule.Host, Name + " executable progress: " + dataReceivedEventArgs.Data);
            var parts = dataReceivedEventArgs.Data.Split(',');

            // With two or more fields, the first two set the checked count and size. With four or
            // more, fields three and four also set the totals. For example, "10,2048,25,4096"
            // gives checked 10/2048 and total 25/4096. A field that fails TryParse sets its
            // counter to 0.
            if (parts.Length >= 2)
            {
                long.TryParse(parts[0], out _scanFoundDefaultItemsCount);
                long.TryParse(parts[1], out _scanFoundDefaultItemsSize);
            }

            if (parts.Length >= 4)
            {
                long.TryParse(parts[2], out _scanAllItemsCount);
                long.TryParse(parts[3], out _scanAllItemsSize);
            }
        }

        public DefaultResponse CancelScan()
        {
            return base.CancelDeviceOptimizer();
        }

        private void Initialize(CleanerName cleanerName)
        {
            this._cleanerName = cleanerName;
            // For example, CleanerName.Storage gives "storagescanner". This name is also the first
            // argument passed to the process.
            this.Name = System.String.Concat(cleanerName.ToString(), "Scanner").ToLowerInvariant();

            switch (cleanerName)
            {
                case CleanerName.Malware:
                case CleanerName.Privacy:
                case CleanerName.Junk:
                    //All of these have the same "analysis license"
                    _analyseFeature = LicenseFeature.SpeedUpMalwarePrivacyJunkAnalysis;
                    break;
                case CleanerName.Performance:
                    _analyseFeature = LicenseFeature.SpeedUpPerformanceAnalysis;
                    break;
                case CleanerName.Storage:
                    _analyseFeature = LicenseFeature.SpeedUpStorageAnalysis;
                    break;
                // Other cleaners leave _analyseFeature at its default enum value.
                default:
                    break;
            }

            this._initialized = true;
        }
    }
}
