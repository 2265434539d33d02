/*
 * Starts, cancels and reports on a repair run for one kind of cleaner; the run is an external
 * optimizer process driven through the device optimization backend. The constructor picks the
 * cleaner's name, license feature and results table. Once the container is set, OnContainerSet
 * resolves the backend registered under the cleaner name and prepares the results cache.
 * StartRepair launches the process on a background thread when the service is initialized, idle
 * and licensed. GetStatus reports the repair counters with an ongoing, canceling or finished
 * state.
 */
using System;
using System.Threading;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Host.Interfaces;
using Dalrotia.SystemSpeedup.Core.Host.Services.Utilities;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Exception;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public partial class RepairService : DeviceOptimizerServiceBase
    {
        public RepairService(CleanerName cleaner)
        {
            // The lock object is created before Initialize runs and before any status query can
            // read the counters.
            _statisticsSync = new object();
            Initialize(cleaner);
        }

        #region Methods

        protected override void OnContainerSet()
        {
            // The backend is keyed by the cleaner name, so each RepairService instance talks to
            // the backend registered for its own cleaner.
            DeviceOptimizationBackend = Container.Resolve<IDeviceOptimizationBackend>(_cleanerName.ToString());
            _resultsCache.Init(_cleanerName.ToString(), ScanResultsTableName, DatabaseService, SettingsService);
        }

        /// <summary>
        /// Starts the Repair process (by starting the optimizer process running the corresponding command)
        /// </summary>
        /// <param name="args">The start repair options.</param>
        /// <returns>Returns with the command execution status.</returns>
        public DefaultResponse StartRepair(RepairStartRepairArgs args)
        {
            Log.Info(LogModule.HostService, "Got start scan command");
            var resp = new DefaultResponse();

            if (!_initialized)
            {
                Log.Error(LogModule.HostService, "ScannerService was not initialized");
                resp.Response = EResponse.ErrorService;
                return resp;
            }

            if (!IsBusy())
            {
                var repairAllowed = ServiceHelper.IsFeatureEnabled(_repairFeature, Container);

                Log.Info(LogModule.HostService, string.Format("RepairFeature is enabled: {0}", repairAllowed));

                if (repairAllowed)
                {
                    Log.Info(LogModule.HostService, String.Format("StartRepair <{0}> -> Start", Name));
                    // The response is returned without waiting. The thread first clears the watch
                    // service's maintenance data, when that service is registered, and then blocks
                    // until the optimizer process exits.
                    _scanThread = TaskFactory.Start("RepairThread", ThreadPriority.Normal, () =>
                    {
                        if (Container.IsRegistered<IOnWatchService>())
                        {
                            Container.Resolve<IOnWatchService>().ClearMaintenanceData();
                        }

                        DeviceOptimizationBackend.StartProcessAndWait(CreateParams(args));
                    });
                    resp.Response = EResponse.StatusAccepted;
                }
                else
                {
                    Log.Info(LogModule.HostService, String.Format("StartRepair <{0}> -> Not allowed", Name));
                    resp.Response = EResponse.ErrorService;
                }
            }
            else
            {
                Log.Info(LogModule.HostService, String.Format("StartRepair <{0}> -> Busy", Name));
                resp.Response = EResponse.StatusBusy;
            }

            // Reached on the accepted, not-allowed and busy paths alike; only the uninitialized
            // early return skips the cache rebuild.
            _resultsCache.Rebuild();
            return resp;
        }

        private string CreateParams(RepairStartRepairArgs args)
        {
            // For example, Name junkcleaner with an ItemsToRepair that formats as 5 gives
            // "/junkcleaner /5", and " /canceled" is appended when the earlier scan was canceled.
            string parameters = string.Format(@"/{0} /{1}", Name, args.ItemsToRepair);
            if (args.ScanWasCanceledBefore)
            {
                parameters += " /canceled";
            }

            return parameters;
        }

        /// <summary>
        /// Stops the Repair process.
        /// </summary>
        /// <returns>Returns with the command execution status.</returns>
        public DefaultResponse CancelRepair()
        {
            // Set before canceling, so that GetStatus reports StatusCanceling rather than
            // StatusOngoing while the process is still shutting down.
            _canceling = true;
            return this.CancelDeviceOptimizer();
        }

        /// <summary>
        /// Used to get the current status of the Repair operation
        /// </summary>        
        /// <returns>The current status of the repair operation</returns>
        public RepairStatusResponse GetStatus()
        {
            Log.Spam(LogModule.HostService, string.Format("GetStatus: <{0}> {1} {2}", GetType().Name, _repairedFiles, _repairedSize));

            RepairStatusResponse resp = new RepairStatusResponse();

            // The four counters are copied together under the lock, so one response does not mix
            // values from different updates.
            lock (_statisticsSync)
            {
                resp.TotalRepairedItems = _repairedFiles;
                resp.TotalRepairedSize = _repairedSize;
                resp.CheckedRepairItems = _checkedFiles;
                resp.CheckedRepairSize = _checkedSize;
            }

            if (IsBusy())
            {
                if (_canceling)
                {
                    resp.Response = EResponse.StatusCanceling;
                }
                else
                {
                    resp.Response = EResponse.StatusOngoing;
                }
            }
            else
            {
                // The cancel flag is reset here, on the first status query after the run ends, so
                // the next run shows as ongoing.
                _canceling = false;
                resp.Response = EResponse.StatusFinished;
            }

            return resp;
        }
        #endregion

        #region PrivateMethods

        /// <summary>
        /// Handles the setting of all necessary properties, depending on which cleaner is used.
        /// </summary>
        /// <param name="cleanerName">The name of the cleaner used (or which we want to use)</param>
        void Initialize(CleanerName cleanerName)
        {
            _cleanerName = cleanerName;
            // Concatenating the enum gives its name, so CleanerName.Junk becomes junkcleaner; this
            // name is also the first process argument.
            Name = string.Concat(cleanerName, "Cleaner").ToLowerInvariant();

            // A cleaner kind other than these three leaves the license feature and table name
            // unassigned, yet the service is still marked initialized.
            switch (cleanerName)
            {
                case CleanerName.Junk:
                    {
                        _repairFeature = LicenseFeature.RepairJunk;
                        ScanResultsTableName = "CleanerJunkItems";
                        break;
                    }
                case CleanerName.Registry:
                    {
                        _repairFeature = LicenseFeature.RepairRegistry;
                        ScanResultsTableName = "CleanerRegistryItems";
                        break;
                    }
                case CleanerName.Privacy:
                    {
                        _repairFeature = LicenseFeature.RepairPrivacy;
                        ScanResultsTableName = "CleanerPrivacyItems";
                        break;
                    }
            }

            _initialized = true;
        }
        #endregion
    }
}
