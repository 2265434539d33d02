/*
 * Entry point of the service process. The static constructor runs before Main: it secures the DLL
 * search path (which triggers StartupDllSearchPath's folder scan), hooks unhandled exceptions, and
 * exits if the common tools assembly fails signature checks. Main then starts logging and verifies
 * two groups of files with AssemblyLoadVerifier, the first synchronously and the second on a
 * background task. Only a first argument of "-host" runs the host service; that happens in a
 * single-instance guarded Unity container and lasts until its message loop ends. Every other path
 * ends the process with an explicit exit code.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Forms;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Common.Tools.FileAuthentication;
using Dalrotia.SystemSpeedup.Core.Common.Library.FileAuthentication;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Host.Services;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Exception;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Service
{
    internal static class Program
    {
        /// <summary>
        /// These two names are the expected signer values handed to AssemblyLoadVerifier in both
        /// verification steps.
        /// </summary>
        private const string CorrectCertCn = "Dalrotia Operations GmbH & Co. KG";
        private const string CorrectCertO = "Dalrotia Operations GmbH";

        #region App init

        /// <summary>
        /// Static initialization completes before Main runs, so these checks happen before Main
        /// touches the other assemblies.
        /// </summary>
        static Program()
        {
            // Secure application DLL search order, against preloader attacks (CVE-2015-0096) 
            StartupDllSearchPath.SecureOrder();

            // Handle non-UI thread exceptions
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            // Verify signer company name of the assemblies we rely on for the security of this Main assembly
            if (!StartupAssemblyLoadVerifier.VerifyCommonTools())
            {
                // The process ends before Main is entered and before logging has been initialized.
                Environment.Exit(-1);
            }
        }

        #endregion

        #region Main, entry point

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            try
            {
                // Logging is set up before verification so that a failed step can be logged.
                Log.Init("Speedup", "SystemSpeedup");
                CommonFunctions.SetEnglishCulture();

                // False is returned only when step 1 fails; a step 2 failure ends the process from
                // its own task instead.
                if (!VerifyAssemblies())
                {
                    Environment.Exit(-42);
                }

                // A first argument other than "-host" skips the host and still exits with 0.
                if (args.Length > 0)
                {
                    Log.Verbose(LogModule.Service, $"Started with args: {String.Concat(args)}");

                    if (args[0] == "-host")
                    {
                        RunHostService();
                    }

                    Log.Verbose(LogModule.Service, "Closing application");
                    // This line is also reached after RunHostService returns, once the message
                    // loop has ended or another instance was already running.
                    Environment.Exit(0);
                }
                else
                {
                    Log.Error(LogModule.Service, "No valid args specified, closing");
                    Environment.Exit(-1);
                }
            }
            catch (Exception e)
            {
                // Exceptions from Main are logged and reported, and then Main returns normally.
                Log.Error(LogModule.Service, $"Unknown runtime error: {e.Message}");
                CommonFunctions.CreateErrorReport(e, "SystemSpeedup", true);
            }
        }

        private static void CurrentDomain_UnhandledException(object sender, System.UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is typed as object, so a value that is not an Exception is wrapped
            // using its ToString text so the report still receives an Exception.
            if (!(e.ExceptionObject is Exception ex))
            {
                ex = new Exception(e.ExceptionObject.ToString());
            }

            Log.Error(LogModule.Service, $"Unhandled exception: {ex.Message}");
            CommonFunctions.CreateErrorReport(ex, "SystemSpeedup", true);
            // The process is ended explicitly after the report has been written.
            Environment.Exit(-1);
        }

        private static void RunHostService()
        {
            Log.Info(LogModule.Service, "Running host service");

            // When another instance is already running, this block does nothing, and Main then
            // exits with 0.
            using (var singleInstance = new SingleInstance(typeof(Program).Assembly.GetName().Name, true))
            {
                if (singleInstance.IsFirst)
                {
                    using (var container = new UnityContainer())
                    {
                        Log.Info(LogModule.Service, "Initializing exception module...");
                        try
                        {
                            // The registration uses the full type name with container-controlled
                            // lifetime, so the resolve by the same name in HostServiceContext gets
                            // this single instance. If registration fails, startup still
                            // continues, and the later resolve fails inside StartServices, which
                            // logs it.
                            container.RegisterType<IModule, Infrastructure.Exception.Module>(
                                typeof(Infrastructure.Exception.Module).FullName, new ContainerControlledLifetimeManager());
                        }
                        catch (Exception e)
                        {
                            Log.Error(LogModule.Service, $"Cannot initialize exception module: {e.Message}");
                        }

                        Log.Info(LogModule.Service, "Initializing communication module...");
                        var hostModule = container.Resolve<Core.Host.Services.Module>();
                        hostModule.Initialize(false);

                        Log.Verbose(LogModule.Service, "Creating context and running host service");
                        // This blocks until the context exits its message loop; the container is
                        // disposed only after that.
                        Application.Run(new HostServiceContext(container));
                        Log.Verbose(LogModule.Service, "Closing host service");
                    }
                }
            }
        }

        #endregion

        #region Signer

        /// <summary>
        /// Verify assemblies.
        /// If step 1 fails, exit.
        /// If step 2 fails, exit.
        /// No special behavior is taken if any of the steps throws exceptions.
        /// </summary>
        private static bool VerifyAssemblies()
        {
            // Step 1 covers the executable and the core library, and it runs synchronously before
            // Main continues.
            var step1Assemblies = new ReadOnlyCollection<string>(new List<string>()
            {
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.SystemSpeedup.Service.exe"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.SystemSpeedup.Core.Common.Library.dll")
            });
            
            using (AssemblyLoadVerifier verifier = new AssemblyLoadVerifier(AppDomain.CurrentDomain,
                System.Diagnostics.Process.GetCurrentProcess().ProcessName, new string[] { CorrectCertCn, CorrectCertO }))
            {
                if (!(verifier.LockAndVerifyAssemblies(step1Assemblies)))
                {
                    Log.Error(LogModule.Service, "File signature verification step 1 failed");
                    return false;
                }
            }

            // ReSharper disable once ConvertToLambdaExpression
            var step2Assemblies = new ReadOnlyCollection<string>(new List<string>()
            {
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.Optimizer.Common.Tools.dll"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.SystemSpeedup.Core.Host.Interfaces.dll"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.SystemSpeedup.Core.Host.Services.dll"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.SystemSpeedup.Core.Services.Interface.dll"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.SystemSpeedup.Infrastructure.Common.dll"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                    "Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes.dll"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                    "Dalrotia.SystemSpeedup.Infrastructure.Exception.dll"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.SystemSpeedup.Core.Host.Database.dll"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.SystemSpeedup.Core.Defrag.dll"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.SystemSpeedup.Core.Shredder.dll"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.Optimizer.Common.Native.dll"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.Optimizer.Common.Native.Library.dll"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.Acp.dll"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "System.Data.SQLite.dll"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "x86\\SQLite.Interop.dll"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Microsoft.Win32.TaskScheduler.dll"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.SystemSpeedup.RealTimeOptimizer.exe"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.SystemSpeedup.RealTime.Client.exe")                  
            });
            
            // Perform following conditional action asynchronously in a new thread, because otherwise the DLL lock
            // in the main thread would hinder assembly relaunch (the new assemblies could not be loaded because old ones
            // are locked).
            TaskFactory.Start(System.Reflection.MethodBase.GetCurrentMethod().Name, () =>
            {
                // Main does not wait for this task because VerifyAssemblies returns true right
                // away. A failure here ends the whole process from the task thread, even if the
                // host service is already running.
                using (AssemblyLoadVerifier verifier = new AssemblyLoadVerifier(AppDomain.CurrentDomain, 
                System.Diagnostics.Process.GetCurrentProcess().ProcessName, new string[] { CorrectCertCn, CorrectCertO }))
                {
                    if (!(verifier.LockAndVerifyAssemblies(step2Assemblies)))
                    {
                        Log.Error(LogModule.Service, "File signature verification step 2 failed");
                        // currently there's no relaunch; if later we'll need relaunch, 
                        // we need to kill the processes which use the damaged binaries, at least the RealTimeOptimizer.exe and the SpeedupHostService.exe
                        Environment.Exit(-42);
                    }
                }
            }, null);

            // True means only that step 1 passed; step 2 may still be running.
            return true;
        }

        #endregion
    }
}
