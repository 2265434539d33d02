/*
 * Runs the speedup Windows service either under the service control manager or, when the arguments
 * include "/console", interactively from a console window. Program creates the
 * DalrotiaSpeedupService and subscribes to its start event. On the first start it builds a
 * ServiceHost and wires the service's stop, shutdown, session-change and power events to that
 * host. The host's start work goes to the thread pool, so the start callback returns without
 * waiting for it. Unhandled exceptions are logged and, once the host's container has an exception
 * service registered, handed to that service too.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Host.Services.ScheduledTasks;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes;
using Dalrotia.SystemSpeedup.Infrastructure.Exception;
using Dalrotia.SystemSpeedup.SpeedupService.Services;
using Log = Dalrotia.SystemSpeedup.Core.Common.Library.Log;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.SpeedupService
{
    public class Program : IDisposable
    {

        private readonly DalrotiaSpeedupService windowsService;
        private ServiceHost serviceHost;

        /// <summary>
        /// The handler is attached before the service object is built, so an uncaught exception
        /// from that point on reaches CurrentDomain_UnhandledException.
        /// </summary>
        public Program()
        {
            //Hookup UnhandledException
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            windowsService = new DalrotiaSpeedupService();
        }

        /// <summary>
        /// Built on first access and then reused; the event subscriptions sit inside the null
        /// check, so they are added only once.
        /// </summary>
        private ServiceHost ServiceHost
        {
            get
            {
                if (serviceHost == null)
                {
                    serviceHost = new ServiceHost(windowsService);
                    windowsService.ServiceStop += serviceHost.OnStop;
                    windowsService.Shutdown += serviceHost.OnShutdown;
                    windowsService.SessionChange += serviceHost.OnSessionChange;
                    windowsService.PowerEvent += serviceHost.OnPowerEvent;
                }

                return serviceHost;
            }
        }

        /// <summary>
        /// Logging and culture are set up before Program is constructed, and the using block
        /// disposes the service and host once Run returns.
        /// </summary>
        public static void Main(string[] args)
        {
            Log.Init("");

            GlobalFunctions.SetEnglishCulture();
            using(var program = new Program())
            program.Run(args);
        }

        public void Run(string[] args)
        {
            // Subscribed before either mode runs, so OnServiceStart is in place before a start can
            // be raised.
            windowsService.ServiceStart += OnServiceStart;
            if (IsConsoleMode(args))
            {
                RunInConsoleMode();
                return;
            }
            RunAsWindowsService();
        }

        private void OnServiceStart(object sender, ServiceStartEventArgs serviceStartEventArgs)
        {
            // The host's OnStart runs on a pool thread, so the caller of the start event continues
            // at once.
            ThreadPool.QueueUserWorkItem(o =>
            { 
                ServiceHost.OnStart(sender, serviceStartEventArgs);
            });
        }

        private bool IsConsoleMode(IEnumerable<string> args)
        {
            // This is an exact, case-sensitive match: "/Console" or "-console" falls through to
            // service mode.
            return args.Contains("/console");
        }

        private void RunInConsoleMode()
        {
            Console.WriteLine("Service running in interactive mode.");
            Console.WriteLine();

            // ServiceBase.OnStart is protected, so it is reached by reflection; invoking it on the
            // instance dispatches to the service's override.
            var onStartMethod = typeof(ServiceBase).GetMethod("OnStart",
                        System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

            Console.Write("Starting {0}...", windowsService.ServiceName);
            // An empty string array stands for a start with no start parameters.
            onStartMethod.Invoke(windowsService, new object[] { new string[] { } });
            Console.Write("Started");

            Console.WriteLine();
            Console.WriteLine();
            Console.WriteLine("Press any key to stop the service ...");

            // Blocks the main thread until a key is pressed, while the started work keeps running
            // on other threads.
            Console.ReadKey();
            Console.WriteLine();


            var onStopMethod = typeof(ServiceBase).GetMethod("OnStop",
                        System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

            Console.Write("Stopping {0}...", windowsService.ServiceName);
            onStopMethod.Invoke(windowsService, null);
            Console.WriteLine("Stopped");


            // Waits one second after stopping before Run returns and the using block in Main
            // disposes the service and host.
            Thread.Sleep(1000);
        }

        private void RunAsWindowsService()
        {
            // Blocks until the service control manager stops the service.
            ServiceBase.Run(windowsService);
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is typed as object and need not derive from Exception, so a plain
            // Exception is built from its text.
            var ex = e.ExceptionObject as System.Exception;
            if (ex == null)
                ex = new System.Exception(e.ExceptionObject.ToString());

            Log.Fatal(LogModule.AllModules, "Unhandled Service Exception: " + ex);

            // BST-335 Error handling should give all information to the developers
            if (serviceHost != null && serviceHost.Container != null && serviceHost.Container.IsRegistered<IExceptionService>())
            {
                var exService = serviceHost.Container.Resolve<IExceptionService>();
                exService.HandleException(ex, false);
            }

        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
                return;

            if (windowsService != null)
                windowsService.Dispose();

            // The host exists only if a start happened, so with no start there is nothing to
            // dispose here.
            if (serviceHost != null)
                serviceHost.Dispose(); serviceHost = null;
        }
        #endregion

    }
}
