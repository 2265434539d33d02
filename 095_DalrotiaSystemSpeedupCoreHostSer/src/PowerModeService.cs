/*
 * Runs power-mode operations for the host as start-then-poll pairs. QuerySchemes starts a
 * background task that fetches the scheme list from the backend, and GetQuerySchemesStatus polls
 * for it. SwitchCurrentMode starts a background switch whose progress GetSwitchingProgress reads
 * from the shared _switchServicesLogger. Initialize subscribes to the boot-time SystemIsReady
 * event, whose handler stores MAXIMUM_PERFORMANCE as the power mode setting. The backend is
 * resolved from the Unity container on first use and then cached.
 */
using System;
using System.Threading;

using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Components.PowerMode;
using Dalrotia.SystemSpeedup.Core.Host.Components.Configuration;
using Dalrotia.SystemSpeedup.Core.Host.Database;
using Dalrotia.SystemSpeedup.Core.Host.Services.Utilities;
using Dalrotia.SystemSpeedup.Core.Services;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Infrastructure.Common;
using Microsoft.Practices.Unity;
namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    internal partial class PowerModeService : HostBaseService 
    {
        [Dependency]
        public ISettingsServiceHost Settings { get; set; }
        [Dependency]
        public ILicenseServiceHost License { get; set; }
        [Dependency]
        public IUnityContainer Container { get; set; }

        private void OnSystemIsReady(object sender, EventArgs eventArgs)
        {
            // Unsubscribes before acting, so each subscription made by Initialize triggers this
            // handler only once.
            Container.Resolve<IBootTimeServiceHost>().SystemIsReady -= OnSystemIsReady;

            SetCurrentPowerMode(PowerMode.MAXIMUM_PERFORMANCE);
        }

        private void SetCurrentPowerMode(PowerMode mode)
        {
            Settings.SetValue(new SettingsSetArgs
            {
                Section = "Power Profiles",
                Key = "PowerMode",
                Value = ((int)mode).ToString()
            });
        }

        /// <summary>
        /// Resolves the backend on first use and caches it; returns null while nothing is cached
        /// and the container has no registration.
        /// </summary>
        private IPowerSchemeManagerBackend GetBackend()
        {
            if (_backend == null && Container.IsRegistered<IPowerSchemeManagerBackend>())
            {
                _backend = Container.Resolve<IPowerSchemeManagerBackend>();
            }

            return _backend;
        }

        public CurrentModeResponse GetQueryCurrentModeStatus()
        {
            string schemeGuid = GetBackend().GetActiveScheme();
            PowerMode powerMode = GetCurrentPowerMode();

            // A NONE mode is reported as MAXIMUM_PERFORMANCE, the same value the SystemIsReady
            // handler stores.
            if (powerMode == PowerMode.NONE)
            {
                powerMode = PowerMode.MAXIMUM_PERFORMANCE;
            }

            Log.Info(LogModule.PowerMode, "GetCurrentMode " + schemeGuid + " " + powerMode);

            return new CurrentModeResponse
            {
                PowerMode = powerMode,
                SchemeGuid = schemeGuid,
                Response = EResponse.OPERATION_COMPLETED
            };
        }

        public DefaultResponse Initialize()
        {
            Container.Resolve<IBootTimeServiceHost>().SystemIsReady += OnSystemIsReady;

            return new DefaultResponse();
        }

        /// <summary>
        /// Starts no work; GetQueryCurrentModeStatus reads the backend and settings synchronously
        /// when polled.
        /// </summary>
        public DefaultResponse QueryCurrentMode()
        {
            var defaultResponse = new DefaultResponse { Response = EResponse.OPERATION_INITIATED };

            return defaultResponse;
        }

        private void WaitForDeliveryOrTimeout(AutoResetEvent deliveryEvent)
        {
            // Waits in 50 ms slices, stopping as soon as the event is signalled. Otherwise the
            // loop runs 300 failed waits down to zero plus one final wait, about 15.05 seconds.
            int timeout = 15000;
            int waitInterval = 50;
            while (!deliveryEvent.WaitOne(waitInterval) && (timeout > 0))
            {
                timeout -= waitInterval;
            }
        }
        
        public PowerSchemesListResponse GetQuerySchemesStatus()
        {
            var result = new PowerSchemesListResponse();

            // A null task reference means no query is running, so a fresh default response is
            // returned.
            if (_querySchemes == null)
            {
                return result;
            }

            if (_querySchemesResponse != null)
            {
                result = _querySchemesResponse;
                // Signalling the event ends the query task's wait, so it clears _querySchemes. The
                // response stays stored, so further polls return it until the next QuerySchemes
                // resets it.
                _querySchemesResultDelivered.Set();
            }
            else
            {
                result.Response = EResponse.IN_PROGRESS;
            }

            return result;
        }

        public DefaultResponse QuerySchemes()
        {
            Log.Info(LogModule.PowerMode, "QuerySchemes ");

            // Allows one query at a time. _querySchemes is cleared only after delivery or the
            // 15-second timeout, so calls during that window are refused.
            if (_querySchemes != null)
            {
                return new DefaultResponse { Response = EResponse.OPERATION_INITIATED_ALREADY };
            }

            // Drops any earlier result so that polls report IN_PROGRESS until the new list is
            // stored.
            _querySchemesResponse = null;

            _querySchemes = TaskFactory.Start("QuerySchemes", () =>
                {
                    try
                    {
                    _querySchemesResponse = new PowerSchemesListResponse(GetBackend().GetSchemeList()); 

                    WaitForDeliveryOrTimeout(_querySchemesResultDelivered);
                    }
                    finally
                    {
                    _querySchemes = null;
                    }
                });

            return new DefaultResponse { Response = EResponse.OPERATION_INITIATED };
        }

        public DefaultResponse SwitchCurrentMode(SwitchModeRequest request)
        {
            Log.Info(LogModule.PowerMode, "SwitchCurrentMode " +
                request.SchemeGuid + " " + request.PowerMode + " " + request.Permanent);

            // The logger is created before the task starts, so GetSwitchingProgress reads this
            // switch's progress at once. The task clears the logger after Execute returns.
            _switchServicesLogger = new SwitchServicesLogger();

            TaskFactory.Start("SwitchCurrentMode", () =>
                {
                    ISwitchCurrentModeTask switchCurrentModeTask = null;

                    // With the power-profile optimization licensed, the full switch task runs;
                    // otherwise the offline-mode variant does.
                    if (ServiceHelper.IsOptimizationAllowed(LicenseFeature.OPTIMIZE_POWER_PROFILES, Container))
                    {
                        switchCurrentModeTask = new SwitchCurrentModeTask(request,
                            Container, null);
                    }
                    else
                    {
                        switchCurrentModeTask = new SwitchPowerProfileOnOfflineMode(request,
                            Container, null);
                    }

                    switchCurrentModeTask.Execute();

                    _switchServicesLogger.Clear();

                });

            return new DefaultResponse { Response = EResponse.OPERATION_INITIATED };
        }

        public SwitchServicesProgress GetSwitchingProgress()
        {
            Log.Verbose(LogModule.PowerMode, "GetSwitchingProgress ");

            if (_switchServicesLogger != null)
            {
                return _switchServicesLogger.Read();
            }

            // With no logger, a licensed caller gets an empty progress object, while an unlicensed
            // one is told the switch is complete at 100 percent.
            if (ServiceHelper.IsOptimizationAllowed(LicenseFeature.OPTIMIZE_POWER_PROFILES, Container))
            {
                return new SwitchServicesProgress();
            }

            return new SwitchServicesProgress { Response = EResponse.OPERATION_COMPLETED, Percentage = 100 };
        }

        public PowerModeService()
        {
            // Starts unsignalled; as an AutoResetEvent it resets after releasing one wait in
            // WaitForDeliveryOrTimeout.
            _querySchemesResultDelivered = new AutoResetEvent(false);
        }
    }
}
