/*
 * Entry point of the service process. It verifies the signatures of the assemblies it loads, then,
 * only with the -host argument, builds a Unity container, initializes the exception and
 * communication modules and runs HostServiceContext on a Windows Forms message loop until it
 * exits. A single-instance guard keyed on the assembly name lets only the first process run the
 * host. Failures end the process through Environment.Exit with distinct codes, and unhandled
 * exceptions on any thread are logged, reported and end the process.
 */
extern alias SystemSpeedupCore;
using System;
using System.Reflection;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Common.Tools.FileAuthentication;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Host.Services;
using Dalrotia.Optimizer.Infrastructure.Exception;
using Microsoft.Practices.Prism.Logging;
using Microsoft.Practices.Unity;
// The start-up check is the first commit's verifier in 117 (locks, Authenticode integrity and publisher).
using AssemblyLoadVerifier = SystemSpeedupCore::Dalrotia.SystemSpeedup.Core.Common.Library.FileAuthentication.AssemblyLoadVerifier;

namespace Dalrotia.Optimizer.Service
{
    internal static class Program
    {
        /// <summary>
        /// A static constructor runs before Main, so the handler is in place before any of Main's
        /// code.
        /// </summary>
        static Program()
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        }

        static void Main(string[] args)
        {
            try
            {
                Log.Init("Optimizer", "Optimizer", true);
                CommonFunctions.SetEnglishCulture();
                
                // Verification runs after logging is up so a failure can be logged, and before any
                // argument handling; -42 is the exit code for a failed check.
                if (!VerifyAssemblies())
                {
                    Environment.Exit(-42);
                }

                // With arguments, any first argument other than -host falls through to exit code
                // 0; with none the process exits with -1.
                if (args.Length > 0)
                {
                    Log.Verbose(LogModule.Service, string.Format("Started with args: {0}", String.Concat(args)));
                    if (args[0] == "-host")
                    {
                        RunHostService();
                    }
                    Log.Verbose(LogModule.Service, "Closing application");
                    Environment.Exit(0);
                }
                Log.Error(LogModule.Service, "No valid args specified, closing");
                Environment.Exit(-1);
            }
            catch (Exception e)
            {
                // The Environment.Exit calls are inside the try, so this catch sees only failures
                // before them; after the report Main returns normally.
                Log.Error(LogModule.Service, "Unknown runtime error: " + e.Message);
                CommonFunctions.CreateErrorReport(e, "Optimizer", true);
            }
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not be an Exception, so any other thrown object is wrapped
            // using its ToString text.
            var ex = e.ExceptionObject as System.Exception ?? new System.Exception(e.ExceptionObject.ToString());
            Log.Error(LogModule.Service, "Unhandled exception: " + ex.Message);
            CommonFunctions.CreateErrorReport(ex, "Optimizer", true);

            Environment.Exit(-1);
        }


        private static void RunHostService()
        {
            Log.Info(LogModule.Service, "Running host service");
            // Keyed on the assembly name; a second process finds IsFirst false, runs nothing and
            // returns to Main, which exits with 0.
            using (var instanceChecker = new SingleInstance(typeof(Program).Assembly.GetName().Name, true))
            {
                if (instanceChecker.IsFirst)
                {
                    using (var container = new UnityContainer())
                    {
                        Log.Info(LogModule.Service, "Initializing exception module...");
                        // A failure here is only logged and start-up carries on, whereas a failure
                        // in the communication module below propagates to Main's catch.
                        try
                        {
                            // Registered as a named singleton and resolved by the same name, so
                            // the cast yields the one Module instance the container keeps.
                            container.RegisterType<Microsoft.Practices.Prism.Modularity.IModule, Dalrotia.Optimizer.Infrastructure.Exception.Module>(typeof(Dalrotia.Optimizer.Infrastructure.Exception.Module).FullName,   new ContainerControlledLifetimeManager());
                            var exceptionModule = (Dalrotia.Optimizer.Infrastructure.Exception.Module)container.Resolve<Microsoft.Practices.Prism.Modularity.IModule>(typeof(Dalrotia.Optimizer.Infrastructure.Exception.Module).FullName);
                            exceptionModule.Initialize(false);
                        }
                        catch (System.Exception e)
                        {
                            Log.Error(LogModule.Service, "Cannot initialize exception module: " + e.Message);
                        }
                        
                        Log.Info(LogModule.Service, "Initializing communication module...");
                        var infrastructureModule = container.Resolve<Dalrotia.Optimizer.Core.Host.Services.Module>();
                        infrastructureModule.Initialize();

                        Log.Verbose(LogModule.Service, "Creating context and running host service");
                        var context = new HostServiceContext(container);

                        // Blocks until the context's thread exits, which HostServiceContext does
                        // on its window's close message; the container is disposed only after
                        // that.
                        System.Windows.Forms.Application.Run(context);
                        Log.Verbose(LogModule.Service, "Closing host service");
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only if every listed file passes. Because &amp;&amp; stops at the first
        /// failure, later files are not checked and the log does not name the failing one. Both the
        /// x86 and x64 SQLite interop files must pass.
        /// </summary>
        private static bool VerifyAssemblies()
        {
            using (var verifier = new AssemblyLoadVerifier(AppDomain.CurrentDomain))
            {
                var valid = 
                    verifier.VerifyAssembly("Dalrotia.Optimizer.Service.exe", true) &&
                    verifier.VerifyAssembly("Dalrotia.Optimizer.Common.Tools.dll", true) &&
                    verifier.VerifyAssembly("Dalrotia.Optimizer.Core.Common.Library.dll", true) &&
                    verifier.VerifyAssembly("Dalrotia.Optimizer.Core.Host.Interfaces.dll", true) &&
                    verifier.VerifyAssembly("Dalrotia.Optimizer.Core.Host.Services.dll", true) &&
                    verifier.VerifyAssembly("Dalrotia.Optimizer.Core.Services.Interface.dll", true) &&
                    verifier.VerifyAssembly("Dalrotia.Optimizer.Infrastructure.Common.dll", true) &&
                    verifier.VerifyAssembly("Dalrotia.Optimizer.Infrastructure.Communication.Pipes.dll", true) &&
                    verifier.VerifyAssembly("Dalrotia.Optimizer.Infrastructure.Exception.dll", true) &&
                    verifier.VerifyAssembly("Dalrotia.Optimizer.Core.Host.Database.dll", true) &&
                    verifier.VerifyAssembly("Dalrotia.Optimizer.Core.Defrag.dll", true) &&
                    verifier.VerifyAssembly("Dalrotia.Optimizer.Common.Native.dll", true) &&
                    verifier.VerifyAssembly("Dalrotia.Optimizer.Common.Native.Library.dll", true) &&
                    verifier.VerifyAssembly("Dalrotia.Acp.dll", true) &&
                    verifier.VerifyAssembly("System.Data.SQLite.dll", true) &&
                    verifier.VerifyAssembly(@"x86\SQLite.Interop.dll", true) &&
                    verifier.VerifyAssembly(@"x64\SQLite.Interop.dll", true) &&
                    verifier.VerifyAssembly("Microsoft.Win32.TaskScheduler.dll", true);

                if (!valid)
                {
                    Log.Error(LogModule.Service, "File signature verification failed");
                }
                return valid;
            }
        }
    }
}
