/*
 * Abstract base for device optimizer services; the property setters wire up behaviour as
 * dependencies are injected. Setting Container runs the OnContainerSet hook, setting
 * SettingsService subscribes to ValueChanged, and setting DeviceOptimizationBackend subscribes to
 * the process exit and output events. Dispose removes those same three handlers from the current
 * instances, so both SettingsService and DeviceOptimizationBackend must be set before it is
 * called. Busy state comes from the scan thread, and cancelling is done by writing "cancel" to the
 * backend process's standard input.
 */
using System;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Host.Database;
using Dalrotia.SystemSpeedup.Core.Host.Interfaces;
using Dalrotia.SystemSpeedup.Core.Host.Services.Utilities;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Common;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Dalrotia.SystemSpeedup.Infrastructure.Exception;
using Dalrotia.Optimizer.Common.Tools;
using Microsoft.Practices.Unity;
using Log = Dalrotia.Optimizer.Common.Tools.Log;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public abstract partial class DeviceOptimizerServiceBase : HostBaseService
    {
        public ILicenseServiceHost LicenseService { get; set; }
        public IDatabaseService DatabaseService { get; set; }
        public IMixpanelServiceHost MixpanelService { get; set; }
        public IUnityContainer Container
        {
            get
            {
                return _container;
            }
            set
            {
                _container = value;
                // The hook runs on every assignment, including null, after the field is stored, so
                // overrides can read Container.
                OnContainerSet();
            }
        }

        protected virtual void OnContainerSet()
        {
        }

        public ISettingsServiceHost SettingsService
        {
            get
            {
                return _settingsService;
            }
            set
            {
                _settingsService = value;
                // A null service is stored without a subscription. Assigning another service
                // subscribes it without unsubscribing the previous one, and Dispose detaches only
                // the current one.
                if (_settingsService != null)
                {
                    _settingsService.ValueChanged += SettingsServiceValueChanged;
                }
            }
        }

        /// <summary>
        /// Returns if an instance of this object is still operational.
        /// </summary>
        /// <returns>Instance operation.</returns>
        protected bool IsBusy()
        {
            // _scanThread is passed by ref, so the helper may update the field itself.
            var busy = CleanerCommonUtils.ThreadIsBusy(ref _scanThread);
            Log.Spam(LogModule.DefragmenterEngine, Name + " is busy = " + busy);
            return busy;
        }

        public IDeviceOptimizationBackend DeviceOptimizationBackend
        {
            get
            {
                return _deviceOptimizationBackend;
            }
            set
            {
                _deviceOptimizationBackend = value;
                // Each assignment subscribes both handlers on the new backend and leaves any
                // earlier backend subscribed; a null value makes the first subscription throw
                // NullReferenceException.
                _deviceOptimizationBackend.ProcessExited += ProcessOnExited;
                _deviceOptimizationBackend.ProcessOnOutputDataReceived += ProcessOnOutputDataReceived;
            }
        }

        protected void ProcessOnExited(object sender, EventArgs e)
        {
            Log.Verbose(LogModule.DefragmenterEngine, Name + " executable exited");
        }

        protected DefaultResponse CancelDeviceOptimizer()
        {
            var response = new DefaultResponse();
            if (IsBusy())
            {
                Log.Info(LogModule.DefragmenterEngine, "Cancel <" + Name + "> cancelling");
                // Cancelled is reported as soon as the text is written; the process exit is not
                // awaited, and ProcessOnExited only logs it.
                this.DeviceOptimizationBackend.WriteToStandardInput("cancel");
                response.Response = EResponse.Cancelled;
            }
            else
            {
                Log.Warning(LogModule.DefragmenterEngine, "Cancel <" + Name + "> not running");
                response.Response = EResponse.Failed;
            }
            return response;
        }

        #region IDisposable Members

        /// <summary>
        ///   Dispose this instance.
        /// </summary>
        public void Dispose()
        {
            SettingsService.ValueChanged -= SettingsServiceValueChanged;
            DeviceOptimizationBackend.ProcessExited -= ProcessOnExited;
            DeviceOptimizationBackend.ProcessOnOutputDataReceived -= ProcessOnOutputDataReceived;
        }

        #endregion

        protected DeviceOptimizerServiceBase()
        {
            // Name prefixes the log lines here and stays empty until a subclass assigns it.
            Name = "";
            ScanResultsTableName = "";

            // Each instance gets its own results cache.
            _resultsCache = new CleanerResultsCache();
        }
    }
}
