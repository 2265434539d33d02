/*
 * Runs the optimizer's host side as a Windows Forms message-loop context. The constructor hooks
 * application exit, opens a message window whose close message ends the loop, raises the
 * thread-pool minimum and starts the services resolved from the Unity container. Shutdown goes
 * back through ApplicationOnExit, which disposes the window and then stops things in order:
 * connection service, scans, repairs, defragmentation, then ACP. The container passed in is the
 * only source of services, so every start and stop step depends on its registrations.
 */
using System;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Host.Services;
using Dalrotia.Optimizer.Core.Host.Services.Utilities;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Communication.Pipes;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.Service
{
    public class HostServiceContext : ApplicationContext
    {
        private readonly IUnityContainer _container;
        /// <summary>
        /// Set to null after disposal so the exit handler disposes the window at most once.
        /// </summary>
        private CustomWindow _customWindow;

        public HostServiceContext(IUnityContainer container)
        {
            _container = container;

            Application.ApplicationExit += ApplicationOnExit;

            _customWindow = new CustomWindow("DalrotiaOptimizerService", "DalrotiaOptimizerService");
            _customWindow.ExitMessage += (sender, args) =>
                {
                    Log.Verbose(LogModule.Service, "Received CLOSE message, exiting application");
                    // ExitThreadCore ends this context's message loop, so Application.Run in
                    // Program returns.
                    ExitThreadCore();
                };
            
            Log.Verbose(LogModule.Service, "Message window created: " + _customWindow.WindowHandle);

            Log.Info(LogModule.Service, string.Format("Running under system account: {0}", RunningUnderSystemAccount()));
            // Raised before StartServices so the services started there already have the larger
            // minimum; up to this minimum the thread pool creates threads on demand instead of
            // throttling their creation.
            UpdateThreadPoolSize();
            StartServices();
        }

        private void ApplicationOnExit(object sender, EventArgs eventArgs)
        {
            Log.Verbose(LogModule.Service, "Application is exiting");
            // The null check and reset keep the window from being disposed twice if this handler
            // runs again, while StopServices still runs each time.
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
            int workerThreads;
            int completionPortThreads;
            ThreadPool.GetMinThreads(out workerThreads, out completionPortThreads);
            Log.Info(LogModule.ConnectionService, "UpdateMinThreadPoolSize: " + workerThreads + " -> " + (workerThreads + 60));
            // Only the worker minimum grows, by 60, and the I/O completion minimum is kept; for
            // example a minimum of 8 workers becomes 68.
            ThreadPool.SetMinThreads(workerThreads + 60, completionPortThreads);
        }

        /// <summary>
        /// Starts services in a fixed order inside one try: the named-pipe connection service, ACP,
        /// the license service (Init before ActivateLicense), then the session logon task. An
        /// exception logs only its message and skips every later step, and the constructor still
        /// goes on, so the context can run with only part of the services started.
        /// </summary>
        private void StartServices()
        {
            try
            {
                Log.Info(LogModule.Service, "Starting connection service...");

                var connectionService = _container.Resolve<IConnectionServiceHost>();
                connectionService.Start(new ConnectionStartArgs { PipeName = "OptimizerHostConnectionService" });

                Log.Info(LogModule.Service, "Initializing required services...");
                
                _container.Resolve<IAcpService>().Init("optimizer", TaskDelay.Get(TaskDelayItem.BackgroundThreadSleep), true);

                _container.Resolve<ILicenseServiceHost>().Init();
                _container.Resolve<ILicenseServiceHost>().ActivateLicense(new LicenseActivateArgs { Delay = TaskDelay.Get(TaskDelayItem.ServiceStart) });

                // The active session's logon step: the restarts popup, then the boot time (Run waits for it).
                var sessionId = GlobalFunctions.DetectCurrentUserSessionId();
                // The session id is read once on this thread and captured by the lambda, so both
                // calls get the same value.
                TaskFactory.Start("SessionLogon", () =>
                {
                    _container.Resolve<IBootApplyServiceHost>().Initialize(new BootApplyInitializeArgs { SessionId = sessionId });
                    _container.Resolve<IBootTimeServiceHost>().Run(new BootTimeRunArgs { SessionId = sessionId });
                });

				Log.Info(LogModule.Service, "Host service started");
            }
            catch (Exception e)
            {
                Log.Error(LogModule.Service, "StartServices error: " + e.Message);
            }
        }

        /// <summary>
        /// Runs from ApplicationOnExit. One try covers all steps, so a failure, say in stopping the
        /// connection service, leaves the later scans, repairs, defragmentation and ACP unstopped,
        /// with only the message logged.
        /// </summary>
        private void StopServices()
        {
            try
            {
                Log.Info(LogModule.Service, "Stopping connection service...");
                var connectionService = _container.Resolve<IConnectionServiceHost>();
                connectionService.Stop();

                Log.Info(LogModule.Service, "Stopping any running scan...");
                // The lifetime session gates the whole block; each scanner is then looked up by
                // its name in the container, and names without a registration are skipped.
                if (_container.Resolve<IServiceLifetimeSession>().IsRegistered<IScannerServiceHost>())
                {
                    // Execute command for all scanners asynchronously
                    foreach (var scanner in GlobalDefinitions.SupportedScanners.Where(item => _container.IsRegistered<IScannerServiceHost>(item.Name)))
                    {
                        _container.Resolve<IScannerServiceHost>(scanner.Name).CancelScan();
                    }
                    // Wait for cancelation of previously executed commands
                    foreach (var scanner in GlobalDefinitions.SupportedScanners.Where(item => _container.IsRegistered<IScannerServiceHost>(item.Name)))
                    {
                        // Waiting only after every cancel has been issued lets the scanners cancel
                        // side by side, so the total wait is bounded by the slowest one rather
                        // than the sum.
                        WaitForCancelation(_container.Resolve<IScannerServiceHost>(scanner.Name));
                    }
                }
                
                Log.Info(LogModule.Service, "Stopping any running repair...");
                // Same two-pass cancel-then-wait pattern as for scans, over the same scanner list
                // but with repair registrations.
                if (_container.Resolve<IServiceLifetimeSession>().IsRegistered<IRepairServiceHost>())
                {
                    // Execute command for all scanners asynchronously
                    foreach (var scanner in GlobalDefinitions.SupportedScanners.Where(item => _container.IsRegistered<IRepairServiceHost>(item.Name)))
                    {
                        _container.Resolve<IRepairServiceHost>(scanner.Name).CancelRepair();
                    }
                    // Wait for cancelation of previously executed commands
                    foreach (var scanner in GlobalDefinitions.SupportedScanners.Where(item => _container.IsRegistered<IRepairServiceHost>(item.Name)))
                    {
                        WaitForCancelation(_container.Resolve<IRepairServiceHost>(scanner.Name));
                    }
                }

                Log.Info(LogModule.Service, "Stopping any running defragmentation...");
                _container.Resolve<IDefragmenterServiceHost>().Cancel(new CancelDefragmenterArgs { Requester = DefragRequester.Service });
                
                Log.Info(LogModule.Service, "Stopping required services...");
                _container.Resolve<IAcpService>().Stop();
                
                Log.Info(LogModule.Service, "Host service stopped");
            }
            catch (Exception e)
            {
                Log.Error(LogModule.Service, "StopServices error: " + e.Message);
            }
        }

        /// <summary>
        /// True when the process runs as LocalSystem; the result is only logged, and the identity
        /// is disposed after the read.
        /// </summary>
        private bool RunningUnderSystemAccount()
        {
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                return identity.IsSystem;
            }
        }

        /// <summary>
        /// Only the concrete ScannerService and RepairService types are waited on; any other
        /// implementation returns at once. Each wait passes the instance's own GetStatus to
        /// WaitForQueryResult along with 60.
        /// </summary>
        private void WaitForCancelation(object p)
        {
            if (p is ScannerService)
            {
                var service = (ScannerService)p;
                service.WaitForQueryResult(service.GetStatus, 60);
            }

            if (p is RepairService)
            {
                var service = (RepairService)p;
                service.WaitForQueryResult(service.GetStatus, 60);
            }
        }
    }
}
