/*
 * Runs the host side of the service inside a WinForms message loop. Constructing the context
 * starts all services, and the loop runs until a close message reaches the hidden window. Startup
 * goes in this order: connection pipe, exception module, settings, database, ACP, then license.
 * Shutdown stops the pipe, cancels every registered scanner and repair host before waiting on any
 * of them, cancels defragmentation, then stops ACP. Both start and stop log and swallow any
 * exception, so a failing step skips the steps after it but never ends the process. Every service
 * is resolved from the one container the caller passes in.
 */
using System;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Host.Database;
using Dalrotia.SystemSpeedup.Core.Host.Services;
using Dalrotia.SystemSpeedup.Core.Host.Services.Utilities;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Exception;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Service
{
    public partial class HostServiceContext : ApplicationContext
    {
        /// <summary>
        /// The caller supplies this container; Program creates it in a using block and disposes it
        /// after Application.Run returns.
        /// </summary>
        private readonly IUnityContainer _container;
        /// <summary>
        /// This is set to null after disposal so a repeated exit event does not dispose the window
        /// twice.
        /// </summary>
        private CustomWindow _customWindow;

        public HostServiceContext(IUnityContainer container)
        {
            _container = container;

            // The handler is subscribed before any service starts, so an application exit always
            // reaches StopServices.
            Application.ApplicationExit += ApplicationOnExit;

            // Create a message window to receive the exit message
            _customWindow = new CustomWindow("QuaneToService", "QuaneToService");
            // ExitThreadCore ends this context's message loop, which lets Application.Run in
            // Program return.
            _customWindow.ExitMessage += (sender, args) =>
            {
                Log.Verbose(LogModule.Service, "Received CLOSE message, exiting application");
                ExitThreadCore();
            };

            Log.Verbose(LogModule.Service, $"Message window created: {_customWindow.WindowHandle}");

            Log.Info(LogModule.Service, $"Running under system account: {RunningUnderSystemAccount()}");

            // This runs before StartServices so the services begin with the enlarged pool.
            UpdateThreadPoolSize();
            StartServices();
        }

        private void ApplicationOnExit(object sender, EventArgs eventArgs)
        {
            Log.Verbose(LogModule.Service, "Application is exiting");

            if (_customWindow != null)
            {
                Log.Verbose(LogModule.Service, "Message window closed");
                _customWindow.Dispose();
                _customWindow = null;
            }

            Log.Verbose(LogModule.Service, "Stopping services");

            StopServices();
        }

        private void UpdateThreadPoolSize()
        {
            ThreadPool.GetMinThreads(out int minWorkerThreads, out int completionPortThreads);
            // Only the worker minimum changes, for example from 8 to 68; the completion-port
            // minimum is passed back unchanged.
            Log.Info(LogModule.General, $"UpdateMinThreadPoolSize: {minWorkerThreads} -> {minWorkerThreads + 60}");
            ThreadPool.SetMinThreads(minWorkerThreads + 60, completionPortThreads);
        }

        private void StartServices()
        {
            try
            {
                Log.Info(LogModule.Service, "Starting connection service...");
                var connectionServiceHost = _container.Resolve<IConnectionServiceHost>();
                // The connection service starts before everything else, so the pipe already exists
                // while the remaining services initialize.
                connectionServiceHost.Start(new ConnectionStartArgs() {PipeName = "SpeedupHostConnectionService"});

                Log.Info(LogModule.Service, "Initializing required services...");

                // The module is resolved by the name Program registers it under. It is cast to the
                // concrete type because that type provides the Initialize(bool) overload used
                // here.
                var exception = (Infrastructure.Exception.Module)_container.Resolve<IModule>(typeof(Infrastructure.Exception.Module).FullName);
                exception.Initialize(false);
                var settingsServiceHost = _container.Resolve<ISettingsServiceHost>();
                settingsServiceHost.Init();

                // The database module is also a named IModule registration, keyed by its full type
                // name.
                var database = _container.Resolve<IModule>(typeof(Core.Host.Database.Module).FullName);
                database.Initialize();

                _container.Resolve<IAcpService>().Init("speedup", TaskDelay.Get(TaskDelayItem.Acp), true);

                var licenseServiceHost = _container.Resolve<ILicenseServiceHost>();
                licenseServiceHost.Init();
                // License activation is requested after Init, with a delay taken from TaskDelay.
                _container.Resolve<ILicenseServiceHost>().ActivateLicense(
                    new LicenseActivateArgs()
                    {
                        Delay = TaskDelay.Get(TaskDelayItem.LicenseActivate)
                    });

                Log.Info(LogModule.Service, "Host service started");
            }
            catch (Exception e)
            {
                // Only the message is logged. Services started before the failure keep running,
                // and the ones after it are never started.
                Log.Error(LogModule.Service, $"StartServices error: {e.Message}");
            }
        }

        private void StopServices()
        {
            try
            {
                Log.Info(LogModule.Service, "Stopping connection service...");
                _container.Resolve<IConnectionServiceHost>().Stop();

                Log.Info(LogModule.Service, "Cancelling any running scan and repair...");

                // Every host gets its cancel request before the code waits on any of them, so they
                // can all wind down at once. Each enum value's name is used as the registration
                // name, and names with no registration are skipped.
                foreach (var cleanerName in Enum.GetValues(typeof(CleanerName)))
                {
                    if (_container.IsRegistered<IScannerServiceHost>(cleanerName.ToString()))
                    {
                        var scannerServiceHost = _container.Resolve<IScannerServiceHost>(cleanerName.ToString());
                        scannerServiceHost.CancelScan();
                    }

                    if (_container.IsRegistered<IRepairServiceHost>(cleanerName.ToString()))
                    {
                        var repairServiceHost = _container.Resolve<IRepairServiceHost>(cleanerName.ToString());
                        repairServiceHost.CancelRepair();
                    }
                }

                Log.Info(LogModule.Service, "Waiting for any running scan and repair...");

                // This second pass waits on the same set of registered hosts that received cancel
                // requests in the first pass.
                foreach (var cleanerName in Enum.GetValues(typeof(CleanerName)))
                {
                    if (_container.IsRegistered<IScannerServiceHost>(cleanerName.ToString()))
                    {
                        WaitForCancelation(_container.Resolve<IScannerServiceHost>(cleanerName.ToString()));
                    }

                    if (_container.IsRegistered<IRepairServiceHost>(cleanerName.ToString()))
                    {
                        WaitForCancelation(_container.Resolve<IRepairServiceHost>(cleanerName.ToString()));
                    }
                }

                Log.Info(LogModule.Service, "Cancelling any running defragmentation...");

                // The request is tagged as coming from the service.
                _container.Resolve<IDefragmenterServiceHost>()
                    .Cancel(new CancelDefragmenterArgs() {Requester = DefragRequester.Service});

                Log.Info(LogModule.Service, "Stopping required services...");
                var acpService = _container.Resolve<IAcpService>();
                acpService.Stop();

                Log.Info(LogModule.Service, "Host service stopped");
            }
            catch (Exception e)
            {
                // A failure in any step skips the later ones; for example, if a wait throws, ACP
                // is never stopped.
                Log.Error(LogModule.Service, $"StopServices error: {e.Message}");
            }
        }

        private bool RunningUnderSystemAccount()
        {
            // The identity is disposed as soon as IsSystem has been read.
            using (var identity = WindowsIdentity.GetCurrent())
            {
                return identity.IsSystem;
            }
        }
    }
}
