/*
 * Entry point of the service host process, which runs under the service control manager or, with
 * the /console argument, interactively. Windows service events are forwarded to a ServiceHost that
 * is created only after startup work on a thread pool thread has locked the listed assemblies and
 * verified them against their stored hashes, exiting the process if that fails. UI files are then
 * locked, a startup over 20 seconds is logged as an error, and the host is started. Dispose
 * releases the verifier, file locker, service wrapper and host.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Security;
using System.ServiceProcess;
using System.Threading;
using Dalrotia.OE.DllHijackPrevention;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Utility;
using Environment = System.Environment;
using LauncherFiles = Dalrotia.OE.Shared.LauncherFiles;

namespace Dalrotia.OE.ServiceHost
{
    public class Program : IDisposable
    {
        static Program()
        {
            // Runs before Main, since Main is a static member, so DLL hijack prevention is in
            // place before the service object is created.
            DllHijackPreventionHelper.PreventDllHijacking();
        }

        private readonly WindowsService windowsService;

        private ServiceHost serviceHost;
        private AssemblyLoadVerifier assemblyLoadVerifier;
        private ContinuingFilesLocker uiFileslocker;

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
        public Program()
        {
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;

            windowsService = new WindowsService("Dalrotia Service Host");

            windowsService.ServiceStop += WindowsServiceOnServiceStop;
            windowsService.Shutdown += WindowsServiceOnShutdown;
            windowsService.SessionChange += WindowsServiceOnSessionChange;
            windowsService.PowerEvent += WindowsServiceOnPowerEvent;
        }

        private void WindowsServiceOnPowerEvent(object sender, PowerBroadcastStatusEventArgs powerBroadcastStatusEventArgs)
        {
            // serviceHost stays null until the thread pool start work creates it, so power,
            // session, shutdown and stop events arriving earlier are dropped.
            serviceHost?.OnPowerEvent(sender, powerBroadcastStatusEventArgs);
        }

        private void WindowsServiceOnSessionChange(object sender, SessionChangeEventArgs sessionChangeEventArgs)
        {
            serviceHost?.OnSessionChange(sender, sessionChangeEventArgs);
        }

        private void WindowsServiceOnShutdown(object sender, EventArgs eventArgs)
        {
            serviceHost?.OnShutdown(sender, eventArgs);
        }

        private void WindowsServiceOnServiceStop(object sender, EventArgs eventArgs)
        {
            serviceHost?.OnStop(sender, eventArgs);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
        public static void Main(string[] args)
        {
            using (Program program = new Program())
            {
                program.Run(args);
            }
        }

        public void Run(string[] args)
        {
            // Attached before either mode begins, so the handler is in place before any start
            // request.
            windowsService.ServiceStart += OnServiceStart;

            if (IsConsoleMode(args))
            {
                RunInConsoleMode();
            }
            else
            {
                RunAsWindowsService();
            }
        }

        private void OnServiceStart(object sender, ServiceStartEventArgs serviceStartEventArgs)
        {
            // Startup work runs on a thread pool thread, so this handler returns without waiting
            // for verification and locking.
            ThreadPool.QueueUserWorkItem(o =>
            {
                assemblyLoadVerifier = new AssemblyLoadVerifier(AppDomain.CurrentDomain, Shared.LauncherFiles.GetAbsolutePathOfAllAssemblies(), Shared.LauncherFiles.GetAssembliesHashes());

                // Timing covers assembly verification, creation of the host and locking of UI
                // files, and is checked against 20 seconds in StartService.
                var stopWatch = new Stopwatch();
                stopWatch.Start();

                if (assemblyLoadVerifier.LockAndVerifyAssemblies() == false)
                {
                    // Verification failure ends the process with exit code 1 before any
                    // ServiceHost exists.
                    Environment.Exit(1);
                }

                StartService(sender, serviceStartEventArgs, stopWatch);
            });
        }

        private void StartService(object sender, ServiceStartEventArgs serviceStartEventArgs, Stopwatch stopWatch)
        {
            // The host receives the same verifier that Program.Dispose later disposes.
            serviceHost = new ServiceHost(assemblyLoadVerifier);

            uiFileslocker = new ContinuingFilesLocker(Shared.LauncherFiles.GetAbsolutePathOfAllUiFiles());
            uiFileslocker.LockAll();

            stopWatch.Stop();
            if (stopWatch.Elapsed.TotalSeconds > 20)
            {
                LoggerFacade.GetCurrentClassLogger().Error("Locking and signature verification took more than 20 seconds");
            }

            serviceHost.OnStart(sender, serviceStartEventArgs);
        }

        private void RunAsWindowsService()
        {
            ServiceBase.Run(windowsService);
        }

        private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            UnhandledExceptionHandler.OnException(LoggerFacade.GetCurrentClassLogger(), e.ExceptionObject);
        }

        private bool IsConsoleMode(IEnumerable<string> args)
        {
            // Contains uses exact, case-sensitive matching, so only "/console" selects console
            // mode; "/Console" or "-console" runs as a service.
            return args.Contains("/console");
        }

        private void RunInConsoleMode()
        {
            // running as console
            Console.WriteLine("Service running in interactive mode.");
            Console.WriteLine();

            // OnStart and OnStop are protected on ServiceBase, so reflection is used to call them
            // directly in console mode.
            MethodInfo onStartMethod = typeof(ServiceBase).GetMethod("OnStart", BindingFlags.Instance | BindingFlags.NonPublic);
            Console.Write("Starting {0}...", windowsService.ServiceName);
            // OnStart receives an empty argument array.
            onStartMethod.Invoke(windowsService, new object[] { new string[] { } });
            Console.Write("Started");
            Console.WriteLine();
            Console.WriteLine();
            Console.WriteLine("Press any key to stop the service ...");
            Console.ReadKey();
            Console.WriteLine();

            MethodInfo onStopMethod = typeof(ServiceBase).GetMethod("OnStop", BindingFlags.Instance | BindingFlags.NonPublic);
            Console.Write("Stopping {0}...", windowsService.ServiceName);
            onStopMethod.Invoke(windowsService, null);
            Console.WriteLine("Stopped");
            Thread.Sleep(1000);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Program has no finalizer; Dispose(false) releases nothing.
            if (!disposing)
            {
                return;
            }

            // These fields are set only by the thread pool start work, so they may still be null
            // if the service never started.
            if (assemblyLoadVerifier != null)
            {
                assemblyLoadVerifier.Dispose();
            }

            if (uiFileslocker != null)
            {
                uiFileslocker.Dispose();
            }

            if (windowsService != null)
            {
                windowsService.Dispose();
            }

            if (serviceHost != null)
            {
                serviceHost.Dispose();
            }
        }
    }
}
