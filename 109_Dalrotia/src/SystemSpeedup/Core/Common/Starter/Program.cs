/*
 * Entry point of the starter executable, which acts according to its command-line switches. The
 * static constructor checks the shared tools library before Main runs and exits with -1 if that
 * fails. Main then sets up logging and culture and checks three more local files, again exiting
 * with -1 on failure. With -umh it writes the session file unless running as system, and with
 * -stest it also marks the scheduler as working. With -launch it shell-executes the rest of the
 * raw command line. Otherwise, if setup is not running and the scheduler check fails, it writes
 * the session file and runs the delayed boot items.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Common.Tools.FileAuthentication;
using Dalrotia.SystemSpeedup.Core.Common.Library.FileAuthentication;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Microsoft.Win32;

namespace Dalrotia.SystemSpeedup.Core.Common.Starter
{
    internal class Program
    {
        /// <summary>
        /// Runs before Main, so Main never starts unless the tools library passed VerifyAssembly.
        /// </summary>
        static Program()
        {
            if (!StartupAssemblyLoadVerifier.VerifyCommonTools())
            {
                Environment.Exit(-1);
            }
        }
        
        private static void Main(string[] args)
        {
            // Hooked first so that exceptions on other threads, which the catch below does not
            // see, are also logged and reported.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            try
            {
                // The first character of the first argument is dropped whatever it is; example:
                // "-umh" gives "Task: umh".
                string task = args.Length != 0 ? "Task: " + args[0].Substring(1) : "";
                Log.Init("Speedup", "SystemSpeedup", task);
                GlobalFunctions.SetEnglishCulture();
                // Exits the process with -1 when verification fails, so none of the switch
                // handling below runs.
                VerifyAssemblies();

                // -umh takes priority: when it is present, -launch and the default path are never
                // considered.
                if (Utils.ParamExists(args, "-umh"))
                {
                    if (Impersonate.IsSystemContext())
                    {
                        Log.Error(LogModule.COMMON_STARTER,
                            "Cannot update UMH file in system context");
                    }
                    else
                    {
                        GlobalFunctions.WriteSessionFile(true);
                    }

                    if (Utils.ParamExists(args, "-stest"))
                    {
                        Scheduler.MarkSchedulerWorks();
                    }
                }
                else
                {
                    if (Utils.ParamExists(args, "-launch"))
                    {
                        // Taken from the raw command line rather than args, so the launched
                        // command keeps its original quoting and spacing.
                        string commandline = Environment.CommandLine;
                        // Needs a space after the switch, so a -launch with nothing after it is
                        // not found and is logged as missing arguments.
                        int dashIndex = commandline.IndexOf("-launch ", StringComparison.InvariantCultureIgnoreCase);
                        if (dashIndex < 0)
                        {
                            Log.Error(LogModule.COMMON_STARTER,
                                "Can't launch an application: launch-arguments are not found");
                        }
                        else
                        {
                            // Moves to the space that ends the -launch token and keeps everything
                            // after it; example: "starter.exe -launch app.exe /x" yields "app.exe
                            // /x".
                            dashIndex = commandline.IndexOf(' ', dashIndex);
                            commandline = commandline.Substring(dashIndex + 1);
                            if (string.IsNullOrEmpty(commandline))
                            {
                                Log.Error(LogModule.COMMON_STARTER,
                                    "Can't launch an application: launch-arguments are empty");
                            }
                            else
                            {
                                Log.Info(LogModule.COMMON_STARTER, "ShellExec: " + commandline);
                                ProcessLauncher.ShellExec(commandline);
                            }
                        }
                    }
                    else
                    {
                        if (GlobalFunctions.SetupMutexExists())
                        {
                            Log.Error(LogModule.COMMON_STARTER,
                                "Cannot start delayed items because setup is currently running");
                        }
                        else
                        {
                            // The check can block for about a minute; the delayed items are
                            // started here only when it reports failure.
                            if (!Scheduler.CheckIfSchedulerWorks())
                            {
                                GlobalFunctions.WriteSessionFile(true);
                                BackupDelayedStarter.DelayLoadBootOptimizer(Process.GetCurrentProcess().SessionId);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.ALL, "Unhandled exception: " + ex.Message);
                GlobalFunctions.CreateErrorReport(ex);
            }
        }

        /// <summary>
        /// A thrown object that is not an Exception is wrapped in one carrying its text, so the
        /// error report always gets an Exception.
        /// </summary>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = e.ExceptionObject as Exception;
            if (ex == null)
            {
                ex = new Exception(e.ExceptionObject.ToString());
            }
            Log.Fatal(LogModule.ALL, "Unhandled Common Starter Exception: " + (ex == null ? null : ex.ToString()));
            GlobalFunctions.CreateErrorReport(ex);
        }
        
        /// <summary>
        /// Paths are based on the application base directory, unlike the tools check, which uses
        /// the executing assembly's folder. The verifier gets the current domain, the process name
        /// and two accepted signer names, and a false result exits with -1.
        /// </summary>
        private static void VerifyAssemblies()
        {
            var assemblies = new ReadOnlyCollection<string>(
                new List<string>
                {
                    Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.SystemSpeedup.Core.Common.Starter.exe"),
                    Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.SystemSpeedup.Core.Common.Library.dll"),
                    Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.SystemSpeedup.Core.Services.Interface.dll")
                });

            using (var verifier = new AssemblyLoadVerifier(AppDomain.CurrentDomain, Process.GetCurrentProcess().ProcessName,
                new[] { "Dalrotia Operations GmbH & Co. KG", "Dalrotia Operations GmbH" }))
            {
                if (!verifier.LockAndVerifyAssemblies(assemblies))
                {
                    Log.Error(LogModule.COMMON_STARTER, "File signature verification failed");
                    Environment.Exit(-1);
                }
            }
        }
    }
}
