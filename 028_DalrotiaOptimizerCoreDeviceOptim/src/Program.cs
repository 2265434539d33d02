/*
 * Console entry point that picks an optimization task from its first argument and ends the process
 * with an exit code for the outcome. Main normalizes the argument through TrimCmdArg, maps it to
 * the Command enum and sends it to one of three handlers. Scanner and cleaner commands build a
 * Unity container, initialize the database and service modules, register the matching
 * IDeviceOptimizationCommand under the lowercased command name and execute it for a session id.
 * The container and command name sit in static fields so the Ctrl+C handler and the stdin reader
 * task can resolve that same command and cancel it. Each path through Main ends in
 * Environment.Exit.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Dalrotia.Optimizer.Common.Native;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.DeviceOptimization.Command;
using Dalrotia.Optimizer.Core.DeviceOptimization.Scanner;
using Dalrotia.Optimizer.Core.Host.Database;
using Dalrotia.Optimizer.Core.Host.Interfaces;
using Dalrotia.Optimizer.Core.Host.Services;
using Dalrotia.Optimizer.Core.Host.Services.Utilities;
using Dalrotia.Optimizer.Core.Services.Interface;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.Core.DeviceOptimization
{
    internal static class Program
    {
        /// <summary>
        /// GetCommand compares the first argument with these names ignoring case; Unknown is what
        /// it returns for anything else.
        /// </summary>
        private enum Command
        {
            Unknown = 0,
            Cleaner,
            JunkScanner,
            RegistryScanner,
            PrivacyScanner,
            ValidShortcut,
            RecycleScanner,
            ScanRecycleBin,
        }

        /// <summary>
        /// Lowercased command name without its leading switch character; it is also the Unity
        /// registration name of the command, which lets the cancel paths resolve it.
        /// </summary>
        private static string _cmd;
        private static UnityContainer _container;

        static Program()
        {
            // Subscribed in the static constructor so the hook is in place before Main runs; it
            // reports exceptions that escape Main's try block, such as those on other threads.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        }

        private static Command GetCommand(string cmd)
        {
            Command result;
            if (!Enum.TryParse(cmd, true, out result))
            {
                return Command.Unknown;
            }

            return result;
        }

        /// <summary>
        /// Registers the command matching cmd as a container-owned singleton named after it, and
        /// returns false when nothing matches. "cleaner" maps to CleanerCommand; otherwise each
        /// CleanerName value with "Scanner" appended is compared ignoring case. Because the
        /// lifetime is container-controlled, the ScannerCommand resolved here to receive SetCleaner
        /// is the same instance later resolved for Execute and Cancel.
        /// </summary>
        private static bool InitializeCommand(UnityContainer container, string cmd)
        {
            if ("cleaner".Equals(cmd))
            {
                container.RegisterType<IDeviceOptimizationCommand, CleanerCommand>("cleaner", new ContainerControlledLifetimeManager());
                return true;
            }

            foreach (CleanerName m in Enum.GetValues(typeof(CleanerName)))
            {
                var scanner = m + "Scanner";
                if (scanner.Equals(cmd, StringComparison.InvariantCultureIgnoreCase))
                {
                    // The registration name is lowercased to match _cmd, so the later Resolve
                    // calls with _cmd find this instance.
                    container.RegisterType<IDeviceOptimizationCommand, ScannerCommand>(scanner.ToLower(), new ContainerControlledLifetimeManager()).Resolve<IDeviceOptimizationCommand>(scanner.ToLower()).SetCleaner(m);
                    return true;
                }
            }

            return false;
        }

        private static void Main(string[] args)
        {
            try
            {
                Log.Init("Optimizer", "Optimizer", true);
                CommonFunctions.SetEnglishCulture();

                // Exit codes from Main are -2 for a missing or empty first argument, -1 for an
                // unsupported command and -42 for an exception caught here; the handlers set their
                // own codes.
                if (!args.Any() || string.IsNullOrEmpty(args[0]))
                {
                    Log.Error(LogModule.Optimizer, "No valid command line parameters");
                    Environment.Exit(-2);
                }
                Log.Verbose(LogModule.Optimizer, "Passed arguments: " + String.Join(" ", args));
                _cmd = TrimCmdArg(args[0]);
                switch (GetCommand(_cmd))
                {
                    case Command.Cleaner:
                    case Command.JunkScanner:
                    case Command.RegistryScanner:
                    case Command.PrivacyScanner:
                    case Command.RecycleScanner:
                        ProcessScannerCleanerCmd(args);
                        break;
                    case Command.ValidShortcut:
                        ProcessValidShortcutCmd(args);
                        break;
                    case Command.ScanRecycleBin:
                        ProcessScanRecycleBinCmd(args);
                        break;
                    default:
                        Log.Error(LogModule.Optimizer, "Unsupported command line parameter: " + _cmd);
                        Environment.Exit(-1);
                        break;
                }
            }
            catch (Exception exc)
            {
                Log.Error(LogModule.Optimizer, "Unknown runtime error: " + exc.Message);
                CommonFunctions.CreateErrorReport(exc, "Optimizer", true);
                Environment.Exit(-42);
            }
        }

        private static void ProcessScannerCleanerCmd(string[] args)
        {
            // The container is also kept in _container so the cancel handlers resolve from this
            // same instance.
            using (var container = (_container = new UnityContainer()))
            {
                InitializeServices(_container);

                UpdateThreadPoolSize();

                int sessionId;
                // A plain number is taken as is, otherwise the value passes through TrimCmdArg.
                // Non-numeric text becomes -1.
                if (!int.TryParse(args.Length >= 2 ? args[1].Trim() : "-1", out sessionId) &&
                    !int.TryParse(TrimCmdArg(args.Length >= 2 ? args[1] : "-1"), out sessionId))
                {
                    sessionId = -1;
                }

                // Two ways to cancel: Ctrl+C or Ctrl+Break, and writing any line to standard
                // input.
                System.Console.CancelKeyPress += Console_CancelKeyPress;

                TaskFactory.Start("ConsoleReadTask", () =>
                {
                    var line = System.Console.In.ReadLine();
                    Log.Info(LogModule.Optimizer, "received " + line + " -> cancelling running command", false);
                    _container.Resolve<IDeviceOptimizationCommand>(_cmd).Cancel();
                }, null);

                // Exits 0 when Execute returns true and 1 otherwise; falling through means no
                // command matched, which gives -1 below.
                if (InitializeCommand(_container, _cmd))
                {
                    ApiCommon.CommonV1SetApplication(ApiCommon.CommonApplication.OptimizerCleaner);
                    Log.Verbose(LogModule.Optimizer, String.Format("Executing command {0} for session {1}", _cmd, sessionId));
                    Environment.Exit(_container.Resolve<IDeviceOptimizationCommand>(_cmd).Execute(sessionId, args) ? 0 : 1);
                }

                Log.Error(LogModule.Optimizer, "Unsupported command line parameter (2): " + _cmd);
                Environment.Exit(-1);
            }
        }

        private static void Console_CancelKeyPress(object sender, ConsoleCancelEventArgs e)
        {
            Log.Info(LogModule.Optimizer, "Ctrl+C or Ctrl+Break was pressed -> cancelling running command", false);
            _container.Resolve<IDeviceOptimizationCommand>(_cmd).Cancel();
        }

        /// <summary>
        /// Strips one leading '/', '\' or '-', then trims and lowercases, so "/JunkScanner "
        /// becomes "junkscanner" and "--x" becomes "-x"; null or empty gives an empty string, which
        /// GetCommand maps to Unknown.
        /// </summary>
        private static string TrimCmdArg(string arg)
        {
            if (string.IsNullOrEmpty(arg))
            {
                return string.Empty;
            }

            if ( arg.StartsWith("/") || arg.StartsWith("\\") || arg.StartsWith("-") )
            {
                arg = arg.Substring(1);
            }
            return arg.Trim().ToLower();
        }

        /// <summary>
        /// Raises the minimum worker thread count by 60 and keeps the I/O minimum as it is; a
        /// minimum of 8 becomes 68, so the pool can start that many workers without its usual
        /// ramp-up delay.
        /// </summary>
        private static void UpdateThreadPoolSize()
        {
            int workerThreads, ioThreads;
            ThreadPool.GetMinThreads(out workerThreads, out ioThreads);
            Log.Info(LogModule.Host, "UpdateMinThreadPoolSize: " + workerThreads + " -> " + (workerThreads + 60), false);
            ThreadPool.SetMinThreads(workerThreads + 60, ioThreads);
        }

        /// <summary>
        /// The database module is registered and initialized only when nothing is registered under
        /// its full type name, while the services module is registered and initialized on every
        /// call. A failure is logged and swallowed, so the caller goes on with whatever was
        /// registered.
        /// </summary>
        private static void InitializeServices(IUnityContainer container)
        {
            try
            {
                Log.Verbose(LogModule.Runtime, "Initializing services: Database");
                if (!container.IsRegistered<IModule>(typeof(Host.Database.Module).FullName))
                    container.RegisterType<IModule, Host.Database.Module>(typeof(Host.Database.Module).FullName, new ContainerControlledLifetimeManager()).Resolve<IModule>(typeof(Host.Database.Module).FullName).Initialize();

                Log.Verbose(LogModule.Runtime, "Initializing services: Misc");
                container.RegisterType<IModule, Host.Services.Module>(typeof(Host.Services.Module).FullName, new ContainerControlledLifetimeManager()).Resolve<IModule>(typeof(Host.Services.Module).FullName).Initialize();
            }
            catch (Exception exc)
            {
                Log.Error(LogModule.Host, "Initializing services error: " + exc.Message);
            }
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var exc = e.ExceptionObject as Exception;
            // ExceptionObject need not be an Exception, so any other object is wrapped in one
            // using its ToString text for the report.
            if (exc == null)
            {
                exc = new Exception(e.ExceptionObject.ToString());
            }

            Log.Error(LogModule.Optimizer, "Unhandled exception: " + exc.Message);
            CommonFunctions.CreateErrorReport(exc, "Optimizer", true);
        }

        /// <summary>
        /// Exit code 1 means the shortcut file exists and its target exists; 0 covers a missing
        /// argument, a missing shortcut file and a missing target.
        /// </summary>
        private static void ProcessValidShortcutCmd(string[] args)
        {
            if (args.Length < 2 || !File.Exists(args[1]))
            {
                Log.Error(LogModule.Optimizer, "Unable to find shortcut");
                Environment.Exit(0);
            }

            bool isValid = ShortCut.ShortcutTargetExists(args[1]);

            if (isValid)
            {
                Environment.Exit(1);
            }

            Environment.Exit(0);
        }

        private static void ProcessScanRecycleBinCmd(string[] args)
        {
            using (var container = (_container = new UnityContainer()))
            {
                InitializeServices(_container);

                // Resolves the backend registered under the name "Recycle" and casts it to
                // RecycleBinCleanerBackend; the process exits 0 when the scan succeeds and -1 when
                // it fails.
                var recycleBackend = (RecycleBinCleanerBackend)_container.Resolve<ICleanerBackend>("Recycle");
                var scan = recycleBackend.ScanRecycleBin();
                if (!scan)
                    Log.Error(LogModule.Optimizer, "Error while scanning recycle bin");

                Environment.Exit(scan ? 0 : -1);
            }
        }
    }
}
