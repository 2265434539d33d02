/*
 * Carries out the runtime work of the service passed in. On start it launches two background
 * threads. One checks the loaded assemblies and stops the service if that check fails. The other
 * builds a Unity container, initializes modules, starts the "Host" and "Tray" pipe services,
 * enables internal scheduled tasks and guards optimized startup entries. A SilentMode registry
 * value is also reset to 0. The stop, session-change and power handlers use the Container that the
 * start thread fills, so they rely on OnStart having run first.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Threading;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Common.Library.FileAuthentication;
using Dalrotia.SystemSpeedup.Core.Host.Services.ScheduledTasks;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Common;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes;
using Microsoft.Win32;
using Log = Dalrotia.SystemSpeedup.Core.Common.Library.Log;
using Module = Dalrotia.SystemSpeedup.Core.Host.Services.Module;
using Dalrotia.SystemSpeedup.Infrastructure.Exception;
using Microsoft.Practices.Unity;
using Microsoft.Practices.Prism.Modularity;

namespace Dalrotia.SystemSpeedup.SpeedupService.Services
{
    [DesignerCategory("Code")]
    public class ServiceHost : IDisposable
    {

        #region fields

        bool disposed;

        readonly ManualResetEvent _initialized = new ManualResetEvent(false);
        Thread _serviceThread;
        Thread _verifyThread;
        AssemblyLoadVerifier _assemblyVerifier;
        private ServiceBase _serviceBase;

        /// <summary>
        /// Null until BackgroundStart assigns it and again after Dispose. It is set on the
        /// background start thread and read by Program's exception handler and by the stop, session
        /// and power handlers here.
        /// </summary>
        public IUnityContainer Container;

        #endregion Members

        #region Constractor / Destructor

        /// <summary>
        /// BackgroundStart calls SetEnglishCulture again on its own thread rather than relying on
        /// this call.
        /// </summary>
        public ServiceHost(ServiceBase serviceBase)
        {
            GlobalFunctions.SetEnglishCulture();
            _serviceBase = serviceBase;
        }
        #endregion Constractor / Destructor

        #region Methods

        public void VerifyAssemblies()
        {
            Log.Info(LogModule.Service, "VerifyAssemblies");

            // Background status means the thread does not keep the process alive, and lowest
            // priority keeps it from competing with startup work.
            _verifyThread = new Thread(BackgroundVerifyAssemblies);
            _verifyThread.IsBackground = true;
            _verifyThread.Priority = ThreadPriority.Lowest;
            _verifyThread.Start();
        }

        void BackgroundVerifyAssemblies()
        {
            Log.Info(LogModule.Service, "BackgroundVerifyAssemblies");

            // Created once and reused on later calls; Dispose releases it.
            if (_assemblyVerifier == null)
                _assemblyVerifier = new AssemblyLoadVerifier(AppDomain.CurrentDomain);
            // On a failed check an event-log entry is attempted, and any error writing it is
            // swallowed so the Stop call below still runs.
            if (!_assemblyVerifier.LockAndVerifyAssemblies())
            {
                try
                {
                    EventLog.WriteEntry("Dalrotia Speedup Service", "Verifying Signature Failed", EventLogEntryType.Error);
                }
                catch (System.Exception)
                {
                }
                Log.Info(LogModule.Service, "BackgroundVerifyAssemblies stopping service");
                // Asks the service to stop, which leads to the stop handling wired up in Program.
                _serviceBase.Stop();
            }

            Log.Info(LogModule.Service, "BackgroundVerifyAssemblies done");
        }

        /// <summary>
        /// Verification and startup run on separate threads at the same time, so modules may start
        /// before verification finishes. DisableSilentMode runs right away on the calling thread.
        /// </summary>
        public void OnStart(object sender, ServiceStartEventArgs args)
        {
            VerifyAssemblies();
            Initialize();
            DisableSilentMode();
        }

        private void Initialize()
        {
            Log.Info(LogModule.Service, "OnStart");

            // The thread is kept in a field so KeepOptimizedStartUpEntries can Join it and wait
            // for startup to finish.
            _serviceThread = new Thread(BackgroundStart);
            _serviceThread.IsBackground = true;
            _serviceThread.Start();

            Log.Info(LogModule.Service, "OnStart - Service initialized.");
        }

        void BackgroundStart()
        {
            Log.Info(LogModule.Service, "BackgroundStart");
            try
            {
                GlobalFunctions.SetEnglishCulture();
                // The field becomes visible to other handlers here, before any registrations
                // exist. OnStop and the exception paths test IsRegistered before resolving.
                Container = new UnityContainer();
				// The exception module is registered under its full type name with a
				// container-controlled lifetime. The instance resolved and initialized on the next
				// line is therefore the one the container keeps.
				Container.RegisterType<IModule, Infrastructure.Exception.Module>(typeof(Infrastructure.Exception.Module).FullName,
				                                                                  new ContainerControlledLifetimeManager());
                ((Infrastructure.Exception.Module)Container.Resolve<IModule>(typeof(Infrastructure.Exception.Module).FullName)).Initialize(false);
                
                // The order matters: module initialization, then immediate services, then the pipe
                // services, then scheduled tasks and startup-entry guarding.
                var module = Container.Resolve<Module>();
                ((UnityModule)module).Initialize();
                module.StartImmediateServices();
                Log.Info(LogModule.Network, "Module initialized");
                // These are named registrations cast to IHostPipeService; both are started here
                // and stopped in OnStop.
                var hostService = (IHostPipeService)Container.Resolve<IConnectionService>("Host");
                hostService.Start();
                var trayService = (IHostPipeService)Container.Resolve<IConnectionService>("Tray");
                trayService.Start();
                Log.Info(LogModule.Network, "Host started");
                SchedulerTasks.EnableInternalTasks(Container);
                Container.Resolve<ICleanOptimizedStartupEntries>().GuardOptimizedEntries();
                Log.Info(LogModule.Network,"Internal scheduler tasks enabled");
            }
            catch (System.Exception ex)
            {
                // A failure at any step skips the remaining steps but does not stop the service;
                // the exception service gets the error only if it has been registered.
                Log.Fatal(LogModule.Service, "BackgroundStart: " + ex.Message + "\n" + ex.InnerException);

                // BST-335 Error handling should give all information to the developers
                if (Container != null && Container.IsRegistered<IExceptionService>())
                {
                    var exService = Container.Resolve<IExceptionService>();
                    exService.HandleException(ex, false);
                }
            }

            Log.Info(LogModule.Service, "BackgroundStart done");
        }

        /// <summary>
        /// Each pipe service is stopped only if it is registered, because startup may have failed
        /// before that point. The module is resolved whenever a container exists.
        /// </summary>
        public void OnStop(object sender, EventArgs args)
        {
            Log.Info(LogModule.Service, "Service OnStop");

            BootTimeHelper.DeleteTestShortcuts();

            _initialized.Reset();

            if (Container != null)
            {
                if (Container.IsRegistered<IConnectionService>("Host"))
                {
                    var hostService = (IHostPipeService)Container.Resolve<IConnectionService>("Host");
                    hostService.Stop();
                }

                if (Container.IsRegistered<IConnectionService>("Tray"))
                {
                    var trayService = (IHostPipeService)Container.Resolve<IConnectionService>("Tray");
                    trayService.Stop();
                }
                var module = Container.Resolve<Module>();
                module.StopImmediateServices();
            }
            Log.Info(LogModule.Network, "Service Host stopped");
        }

        public void OnShutdown(object sender, EventArgs args)
        {
            Log.Info(LogModule.Service,"Service OnShutdown");
            _initialized.Reset();
        }

        #endregion Methods

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag turns later calls into no-ops. The verifier and container fields are
        /// nulled so no other code uses them after disposal.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                _initialized.Reset();
                if (disposing)
                {
                    // Dispose managed resources
                    if (_assemblyVerifier != null)
                    {
                        _assemblyVerifier.Dispose();
                        _assemblyVerifier = null;
                    }
                    if (Container != null)
                    {
                        Container.Dispose();
                        Container = null;
                    }
                    if (_initialized != null)
                        _initialized.Close();
                }

                disposed = true;
            }
        }
        #endregion

        /// <summary>
        /// Only logon and logoff do any work; every other reason is just logged.
        /// </summary>
        public void OnSessionChange(object sender, SessionChangeEventArgs e)
        {
            Log.Info(LogModule.Service, "Service OnSessionChange: " + e.SessionChangeDescription.Reason);

            switch (e.SessionChangeDescription.Reason)
            {
                case SessionChangeReason.SessionLogon:
                case SessionChangeReason.SessionLogoff:
                    {
                        KeepOptimizedStartUpEntries();
                        break;
                    }
            }
        }

        private void DisableSilentMode()
        {
            var sectionPath = System.IO.Path.Combine(GlobalDefinitions.SpeedupRegKey, SettingsSections.UserInterface);
            // Reads the value, falling back to Defaults.SilentMode when it is absent, and writes 0
            // only when the result is nonzero. An existing 0 is left untouched, while a missing
            // value with a nonzero default is created as 0.
            var val = RegistryHelper.ReadInteger(sectionPath, "SilentMode", Defaults.SilentMode);

            // switch it off as soon as the service is started
            if (val != 0)
                Registry.SetValue(sectionPath, "SilentMode", 0, RegistryValueKind.DWord);
        }

        private void KeepOptimizedStartUpEntries()
        {
            Log.Info(LogModule.Service, "CleanOptimizedStartUpEntries");

            // If OnStart never ran there is no startup to wait for and no container to use.
            if (_serviceThread == null)
                return;

            // Blocks the session-change callback until BackgroundStart has finished or failed, so
            // guarding runs on a container that has completed startup.
            _serviceThread.Join();

            if (Container == null)
                return;

            Container.Resolve<ICleanOptimizedStartupEntries>().GuardOptimizedEntries();
        }

        public void OnPowerEvent(object sender, PowerBroadcastStatusEventArgs e)
        {
			Log.Info(LogModule.Service, "Service OnPowerEvent");
			// Only resume from suspend acts, by refreshing the scheduler service; other power
			// events are only logged.
			switch (e.PowerBroadcastStatus)
			{
				case PowerBroadcastStatus.ResumeSuspend:
					Log.Info(LogModule.Host, "Check for computer profile update after system suspend.");
					Container.Resolve<ISchedulerService>().Refresh();
					break;
			}
		}
    }
}
