/*
 * Runs a repair on the host. StartRepair refuses when a run is already in progress or a repair
 * license feature is off. Otherwise it hands off to a background task that waits for item
 * selection to finish, clears on-watch maintenance data if that service is registered, and starts
 * the optimization process with a /Cleaner argument. Progress lines from the process are parsed
 * into four counters under a lock. GetStatus copies those counters under the same lock and reports
 * in progress, cancelling or completed.
 */
using System;
using System.Linq;
using System.Threading;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Host.Services.Utilities;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Practices.Unity;
using Dalrotia.SystemSpeedup.Core.Host.Interfaces;
using Dalrotia.Optimizer.Common.Tools;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    /// <summary>
    /// Defines the backend RepairService
    /// </summary>
    public partial class RepairService : DeviceOptimizerServiceBase, IRepairServiceHost
    {
        /// <summary>
        /// License features that must all be enabled before a repair may start.
        /// </summary>
        private readonly LicenseFeature[] _repairFeatures;
        /// <summary>
        /// Guards the four counters below so a reader gets the values of one progress line, not a
        /// mix of two.
        /// </summary>
        private readonly object _statisticsSync = new object();
        private long _checkedFiles = 0;
        private long _checkedSize = 0;
        private long _repairedFiles = 0;
        private long _repairedSize = 0;

        /// <summary>
        /// Set by CancelRepair and cleared by GetStatus once the run is no longer busy.
        /// </summary>
        private bool _canceling = false;

        /// <summary>
        /// Gets or sets the statistics service
        /// </summary>
        [Dependency]
        public IStatisticsServiceHost StatisticsService { get; set; }

        /// <summary>
        /// Gets or sets the result items service 
        /// </summary>
        [Dependency]
        public IResultItemsServiceHost ResultItemsService { get; set; }

        /// <summary>
        /// Called when container is set.
        /// </summary>
        protected override void OnContainerSet()
        {
            DeviceOptimizationBackend = Container.Resolve<IDeviceOptimizationBackend>();
        }

        /// <summary>
        /// Starts the repair on the host
        /// </summary>
        /// <param name="args">StartRepair arguments</param>
        /// <returns>The default response</returns>
        public DefaultResponse StartRepair(RepairStartRepairArgs args)
        {
            Log.Info(LogModules, "Got start scan command");

            var response = new DefaultResponse();

            if (!IsBusy())
            {
                // All returns true for an empty feature array, so with no features listed the
                // repair is allowed.
                var repairFeatureEnabled = _repairFeatures.All(repairFeature => repairFeature.IsFeatureEnabled(Container));
                Log.Info(LogModules, $"RepairFeature is enabled: {repairFeatureEnabled}");

                if (repairFeatureEnabled)
                {
                    // Only the repaired counters are reset; the checked counters keep their
                    // previous values until the process reports its first progress line.
                    _repairedSize = 0;
                    _repairedFiles = 0;

                    Log.Info(LogModules, "StartRepair -> Start");
                    // The request returns Ok at once while the work runs on this named task, so a
                    // selection timeout is only logged, not reported in the response.
                    _scanThread = TaskFactory.Start("RepairThread", ThreadPriority.Normal, () =>
                    {
                        if (!WaitForSelectionComplete())
                        {
                            Log.Error(LogModule.Repair, "Selection of items didn't end in time, optimization is cancelled.");
                            return;
                        }

                        if (Container.IsRegistered<IOnWatchService>())
                        {
                            var onWatchService = Container.Resolve<IOnWatchService>();
                            onWatchService.ClearMaintenanceData();
                        }

                        // For snapshot 7 with no canceled cleaner scan, the argument string is
                        // "/Cleaner 7".
                        DeviceOptimizationBackend.StartProcessAndWait(CreateParams(args.SnapshotId));
                    });
                    response.Response = EResponse.Ok;
                }
                else
                {
                    Log.Info(LogModules, "StartRepair -> Not allowed");
                    response.Response = EResponse.NotAllowed;
                }
            }
            else
            {
                Log.Info(LogModules, "StartRepair -> Busy");
                response.Response = EResponse.Busy;
            }

            return response;
        }

        private bool WaitForSelectionComplete()
        {
            // 300 tries with a 100 ms pause allow roughly 30 seconds; it returns true as soon as
            // selection reports OperationCompleted.
            for (var safeGuard = 0; safeGuard < 300; safeGuard++)
            {
                if (ResultItemsService.GetStatusSetCategoryItemsChecked().Response == EResponse.OperationCompleted)
                {
                    return true;
                }

                Thread.Sleep(100);
            }

            return false;
        }

        private string CreateParams(int snapshotId)
        {
            var parameters = $"/Cleaner {snapshotId}";
            // Mark the repair as canceled if the last scan of any cleaner was canceled
            foreach (CleanerName cleaner in Enum.GetValues(typeof(CleanerName)))
            {
                if (StatisticsService.GetCleaner(new StatisticsGetCleanerArgs { Name = cleaner.ToString() }).LastScanCanceled)
                {
                    parameters += " /canceled";
                    // The break keeps the flag from being appended more than once, so snapshot 7
                    // with any canceled cleaner gives "/Cleaner 7 /canceled".
                    break;
                }
            }
            return parameters;
        }

        /// <summary>
        /// The optimize process output data handler.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="dataReceivedEventArgs">The DataReveivedEventArgs.</param>
        protected override void ProcessOnOutputDataReceived(object sender, System.Diagnostics.DataReceivedEventArgs dataReceivedEventArgs)
        {
            // Blank lines are ignored, as is the null Data that signals the end of the output
            // stream.
            if (string.IsNullOrWhiteSpace(dataReceivedEventArgs.Data))
            {
                return;
            }

            Log.Verbose(LogModules, $"{Name} executable progress: {dataReceivedEventArgs.Data}");

            // 0: checked file count, 1: checked file size, 2: repaired file count, 3: repaired file size
            var progressArray = dataReceivedEventArgs.Data.Split(',');

            // Lines with fewer than four comma-separated fields leave the counters untouched, and
            // fields past the fourth are ignored; "10,2048,3,512" sets the counters to 10, 2048, 3
            // and 512.
            if (progressArray.Length >= 4)
            {
                lock (_statisticsSync)
                {
                    // A field that fails to parse sets its counter to 0, since TryParse writes 0
                    // to the out value on failure.
                    long.TryParse(progressArray[0], out _checkedFiles);
                    long.TryParse(progressArray[1], out _checkedSize);
                    long.TryParse(progressArray[2], out _repairedFiles);
                    long.TryParse(progressArray[3], out _repairedSize);
                }
            }
        }

        /// <summary>
        /// Cancels repair
        /// </summary>
        /// <returns>The default response</returns>
        public DefaultResponse CancelRepair()
        {
            // The flag is set before cancelling so GetStatus reports Cancelling rather than
            // InProgress while the run winds down.
            _canceling = true;
            return CancelDeviceOptimizer();
        }

        /// <summary>
        /// Gets the status of the repair
        /// </summary>
        /// <returns>The repair status response</returns>
        public RepairStatusResponse GetStatus()
        {
            Log.Spam(LogModules, "GetStatus: <" + GetType().Name + "> " + _repairedFiles + " " + _repairedSize);

            var response = new RepairStatusResponse();

            // The counters are copied under the same lock the output handler writes under.
            lock (_statisticsSync)
            {
                response.TotalRepairedItems = _repairedFiles;
                response.TotalRepairedSize = _repairedSize;
                response.CheckedRepairItems = _checkedFiles;
                response.CheckedRepairSize = _checkedSize;
            }

            if (IsBusy())
            {
                response.Response = _canceling ? EResponse.Cancelling : EResponse.InProgress;
            }
            else
            {
                // The flag resets only when status is polled after the run ends; this keeps a
                // later run from being reported as cancelling.
                _canceling = false;
                response.Response = EResponse.OperationCompleted;
            }

            return response;
        }
    }
}
