/*
 * Abstract base for services that run a device optimization as a backend process. Assigning
 * DeviceOptimizationBackend subscribes to the process's exit and output events, and Dispose
 * removes those subscriptions again. IsBusy is decided by the scan thread. A cancel first writes
 * "cancel" to the process's standard input and, if the scan is still busy one second later,
 * terminates the process. When a Scanner setting whose key contains SkipCreatedWithin changes
 * while no scan runs, all cached result entries are invalidated.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Host.Interfaces;
using Dalrotia.SystemSpeedup.Core.Host.Services.Utilities;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public abstract class DeviceOptimizerServiceBase : HostBaseService, IDisposable
    {
        /// <summary>
        /// Thread that derived classes run their scan on. IsBusy hands it by reference to
        /// ThreadIsBusy to decide whether a scan is active.
        /// </summary>
        protected Thread _scanThread;
        private IDeviceOptimizationBackend _deviceOptimizationBackend;
        public string Name = "";
        public string ScanResultsTableName = "";
        /// <summary>
        /// Derived classes handle the backend's output lines here. It is attached in the
        /// DeviceOptimizationBackend setter.
        /// </summary>
        protected abstract void ProcessOnOutputDataReceived(object sender, DataReceivedEventArgs dataReceivedEventArgs);

        [Dependency]
        public ILicenseServiceHost LicenseService { get; set; }

        [Dependency]
        public IDatabaseService DatabaseService { get; set; }

        [Dependency]
        public IMixpanelServiceHost MixpanelService { get; set; }

        private IUnityContainer _container;

        [Dependency]
        public IUnityContainer Container
        {
            get => _container;
            set
            {
                _container = value;
                // Hook that runs every time the container is injected, so derived classes can
                // resolve their own dependencies from it.
                OnContainerSet();
            }
        }

        protected virtual void OnContainerSet()
        {
        }

        private ISettingsServiceHost _settingsService;

        [Dependency]
        public ISettingsServiceHost SettingsService
        {
            get => _settingsService;
            set
            {
                _settingsService = value;
                // A null service is stored without subscribing. Each non-null assignment adds one
                // more handler and does not remove an earlier one.
                if (_settingsService != null)
                {
                    _settingsService.ValueChanged += SettingsServiceValueChanged;
                }
            }
        }

        public IDeviceOptimizationBackend DeviceOptimizationBackend
        {
            get => _deviceOptimizationBackend;
            // Requires a non-null backend, because both event subscriptions dereference it.
            set
            {
                _deviceOptimizationBackend = value;
                _deviceOptimizationBackend.ProcessExited += ProcessOnExited;
                _deviceOptimizationBackend.ProcessOnOutputDataReceived += ProcessOnOutputDataReceived;
            }
        }

        protected bool IsBusy()
        {
            var isBusy = CleanerCommonUtils.ThreadIsBusy(ref _scanThread);
            Log.Spam(LogModule.AppHost, Name + " is busy = " + isBusy);
            return isBusy;
        }

        protected void ProcessOnExited(object sender, EventArgs e)
        {
            Log.Info(LogModule.AppHost, Name + " finished");
        }

        /// <summary>
        /// Returns Cancelling at once once the cancel request has been written. Termination, if
        /// needed, happens later on a separate task, and if no scan is running the result is
        /// Failed.
        /// </summary>
        protected DefaultResponse CancelDeviceOptimizer()
        {
            var response = new DefaultResponse();
            if (IsBusy())
            {
                Log.Info(LogModule.AppHost, "Cancel <" + Name + "> cancelling");
                DeviceOptimizationBackend.WriteToStandardInput("cancel");

                response.Response = EResponse.Cancelling;

                TaskFactory.Start(Name + "CancelTask", () =>
                {
                    // Gives the process one second to act on the cancel request before it is
                    // terminated.
                    Thread.Sleep(1000);

                    if(IsBusy())
                    {
                        DeviceOptimizationBackend.TerminateProcess();
                    }
                });
            }
            else
            {
                Log.Warning(LogModule.AppHost, "Cancel <" + Name + "> not running");
                response.Response = EResponse.Failed;
            }

            return response;
        }

        /// <summary>
        /// Only the Scanner section is checked, and the key is matched case-insensitively as a
        /// substring. The cache is left alone while a scan is running.
        /// </summary>
        private void SettingsServiceValueChanged(object sender, SettingsSetArgs e)
        {
            Log.Spam(LogModule.AppHost, "SettingsServiceValueChanged: <" + GetType().Name + "> " + e.Key + ":" + e.Section + ":" + e.Value);

            if (e.Section == "Scanner")
            {
                if (e.Key.ToLower().Contains("SkipCreatedWithin".ToLower()))
                {
                    if (!IsBusy())
                    {
                        ResultItemsCache.InvalidateAllEntries(DatabaseService);
                        Log.Spam(LogModule.AppHost, "Essential setting changed - invalidating results cache");
                    }
                }
            }
        }

        /// <summary>
        /// Both SettingsService and DeviceOptimizationBackend must have been assigned, because both
        /// are dereferenced here without null checks.
        /// </summary>
        public void Dispose()
        {
            this.SettingsService.ValueChanged -= SettingsServiceValueChanged;
            this.DeviceOptimizationBackend.ProcessExited -= ProcessOnExited;
            this.DeviceOptimizationBackend.ProcessOnOutputDataReceived -= ProcessOnOutputDataReceived;
        }
    }
}
