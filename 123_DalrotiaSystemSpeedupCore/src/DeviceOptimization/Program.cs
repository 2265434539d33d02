/*
 * Command-line entry point that runs one device-optimization task chosen by the first argument and
 * reports the outcome mainly through the process exit code. Main checks the program's files,
 * normalizes the first argument with TrimCmdArg, maps it to a Command and passes the whole
 * argument array to one Process method. Each Process method creates its own UnityContainer, stores
 * it in _container, registers the host modules through InitializeServices, then resolves backends
 * or service hosts from it. _cmd and _container are shared with the Ctrl+C handler and the
 * standard-input reader task, which both cancel the running scanner or cleaner command.
 */
using Dalrotia.Optimizer.Common.Native;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Common.Tools.FileAuthentication;
using Dalrotia.SystemSpeedup.Core.Common.Library.FileAuthentication;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.DeviceOptimization.Command;
using Dalrotia.SystemSpeedup.Core.Host.Database;
using Dalrotia.SystemSpeedup.Core.Host.Services;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Core.Host.Services.Utilities;
using Dalrotia.SystemSpeedup.Maintenance;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace Dalrotia.SystemSpeedup.Core.DeviceOptimization
{
    internal static class Program
    {
        /// <summary>
        /// Names are matched against the trimmed first argument ignoring case, so "/JunkScanner"
        /// and "-junkscanner" both select JunkScanner. Unknown is what GetCommand returns when
        /// nothing matches, and it falls to the error branch in Main.
        /// </summary>
        private enum Command
        {
            Unknown,
            Cleaner,
            JunkScanner,
            RegistryScanner,
            PrivacyScanner,
            ValidShortcut,
            RecycleScanner,
            ScanRecycleBin,
            MsiScanner,
            ScanStartupEntries,
            OptimizeStartupEntries,
            Uninstaller
        }
        /// <summary>
        /// Lower-cased, prefix-free first argument set by Main; it is also the name under which the
        /// scanner or cleaner command is registered and resolved.
        /// </summary>
        private static string _cmd;
        /// <summary>
        /// Container of the Process method currently running; the cancel handler and console reader
        /// task resolve through it, so it is only usable inside that method's using block.
        /// </summary>
        private static UnityContainer _container;

        /// <summary>
        /// A static constructor runs before Main, so the unhandled-exception hook and the
        /// common-tools check are in place before any argument is read; a failed check ends the
        /// process with -1.
        /// </summary>
        static Program()
        {
            StartupDllSearchPath.SecureOrder();
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            if (!StartupAssemblyLoadVerifier.VerifyCommonTools())
            {
                Environment.Exit(-1);
            }
        }

        /// <summary>
        /// TryParse ignores case here; it also accepts numeric strings such as "3", which parse to
        /// the enum member with that value.
        /// </summary>
        private static Command GetCommand(string cmd)
        {
            if (!Enum.TryParse(cmd, true, out Command command))
                return Command.Unknown;

            return command;
        }

        /// <summary>
        /// Registers the command object that ProcessScannerCleanerCmd later resolves by _cmd;
        /// returns false when _cmd names neither the cleaner nor any CleanerName scanner.
        /// </summary>
        private static bool InitializeCommand(UnityContainer container, string cmd)
        {
            // This is an exact, case-sensitive comparison; it matches because TrimCmdArg has
            // already lower-cased _cmd.
            if ("cleaner".Equals(cmd))
            {
                container.RegisterType<IDeviceOptimizationCommand, CleanerCommand>("cleaner",
                    new ContainerControlledLifetimeManager());

                return true;
            }

            // Every CleanerName value is tried as "<name>Scanner"; the first one that equals the
            // command ignoring case wins.
            foreach (var cleanerName in Enum.GetValues(typeof(CleanerName)))
            {
                var cleanerCmd = cleanerName + "Scanner";
                if (cleanerCmd.Equals(cmd, StringComparison.InvariantCultureIgnoreCase))
                {
                    // The registration name is lower-cased so that Resolve(_cmd) with the
                    // lower-cased _cmd finds it. The lifetime manager keeps one instance per
                    // container, so the SetCleaner call made here configures the same object that
                    // is later executed and cancelled.
                    container.RegisterType<IDeviceOptimizationCommand, ScannerCommand>(cleanerCmd.ToLower(),
                            new ContainerControlledLifetimeManager())
                        .Resolve<IDeviceOptimizationCommand>(cleanerCmd.ToLower()).SetCleaner((CleanerName)cleanerName);

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Exit codes used here: -1 for failed file verification or an unsupported command, -2 for
        /// a missing first argument, -42 for an exception that reaches this catch, otherwise
        /// whatever the chosen Process method sets.
        /// </summary>
        private static void Main(string[] args)
        {
            try
            {
                // Drops the first character of the first argument, meant as its "/" or "-" prefix,
                // so the log records the tool name.
                var additionalLogInfo = args.Length > 0 ? "Tool: " + args[0].Substring(1) : ""; 
                Log.Init("Speedup", "SystemSpeedup", additionalLogInfo);
                CommonFunctions.SetEnglishCulture();

                // Runs after logging is initialized so a verification failure is written to the
                // log before exiting.
                if (!VerifyAssemblies())
                {
                    Environment.Exit(-1);
                }

                if (!args.Any() || string.IsNullOrEmpty(args[0]))
                {
                    Log.Error(LogModule.GeneralCommon, "No valid command line parameters");
                    Environment.Exit(-2);
                }

                _cmd = TrimCmdArg(args[0]);
                var commandLineTool = GetCommand(_cmd);

                Log.Info(LogModule.GeneralCommon, "Passed arguments: " + string.Join(" ", args));

                // Cleaner and the scanner commands share one path because InitializeCommand tells
                // them apart by name; the remaining commands each have their own handler with
                // their own argument layout.
                switch (commandLineTool)
                {
                    case Command.Cleaner:
                    case Command.JunkScanner:
                    case Command.RegistryScanner:
                    case Command.PrivacyScanner:
                    case Command.RecycleScanner:
                    case Command.MsiScanner:
                        ProcessScannerCleanerCmd(args);
                        break;
                    case Command.ValidShortcut:
                        ProcessValidShortcutCmd(args);
                        break;
                    case Command.ScanRecycleBin:
                        ProcessScanRecycleBinCmd(args);
                        break;
                    case Command.ScanStartupEntries:
                        ProcessScanStartupEntries(args);
                        break;
                    case Command.OptimizeStartupEntries:
                        ProcessOptimizeStartupEntries(args);
                        break;
                    case Command.Uninstaller:
                        ProcessUninstaller(args);
                        break;
                    default:
                        Log.Error(LogModule.GeneralCommon, "Unsupported command line parameter: " + _cmd);
                        Environment.Exit(-1);
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.GeneralCommon, "Unknown runtime error: " + ex.Message);
                CommonFunctions.CreateErrorReport(ex, "SystemSpeedup", true);
                Environment.Exit(-42);
            }
        }

        /// <summary>
        /// Runs the scanner or cleaner command named by _cmd and exits with 0 when Execute returns
        /// true and 1 otherwise.
        /// </summary>
        private static void ProcessScannerCleanerCmd(string[] args)
        {
            using (_container = new UnityContainer())
            {
                InitializeServices(_container);
                UpdateThreadPoolSize();

                // Both cancellation paths are wired before the command runs: Ctrl+C/Ctrl+Break, or
                // any line written to standard input by a parent process.
                Console.CancelKeyPress += Console_CancelKeyPress;
                TaskFactory.Start("ConsoleReadTask", () =>
                {
                    var line = Console.In.ReadLine();

                    Log.Info(LogModule.GeneralCommon, "received " + line +
                                                      " -> cancelling running command");

                    // Resolves the same container-controlled instance that is executing, so Cancel
                    // reaches the running command.
                    _container.Resolve<IDeviceOptimizationCommand>(_cmd).Cancel();
                }, null);

                if (InitializeCommand(_container, _cmd))
                {
                    // Called only after a command has been registered and just before it runs.
                    ApiCommon.CommonV1SetApplication(1);

                    Log.Verbose(LogModule.GeneralCommon, $"Executing command {_cmd}");

                    // Environment.Exit ends the process here, so the error lines below run only
                    // when InitializeCommand returned false.
                    Environment.Exit(_container.Resolve<IDeviceOptimizationCommand>(_cmd).Execute(args) ? 0 : 1);
                }

                Log.Error(LogModule.GeneralCommon, "Unsupported command line parameter (2): " + _cmd);
                Environment.Exit(-1);
            }
        }

        private static void Console_CancelKeyPress(object sender, ConsoleCancelEventArgs e)
        {
            Log.Info(LogModule.GeneralCommon, "Ctrl+C or Ctrl+Break was pressed -> cancelling running command");
            _container.Resolve<IDeviceOptimizationCommand>(_cmd).Cancel();
        }

        /// <summary>
        /// Removes one leading "/", "\" or "-", then trims and lower-cases; for example "
        /// -RegistryScanner " keeps its leading space, so no prefix is removed and the result is
        /// "-registryscanner", whereas "-RegistryScanner" gives "registryscanner".
        /// </summary>
        private static string TrimCmdArg(string arg)
        {
            if (string.IsNullOrEmpty(arg)) return string.Empty;

            if (arg.StartsWith("/") || arg.StartsWith("\\") || arg.StartsWith("-"))
                arg = arg.Substring(1);

            return arg.Trim().ToLower();
        }

        /// <summary>
        /// Raises the minimum worker-thread count by 60 and leaves the I/O minimum unchanged; for
        /// example a minimum of 8 becomes 68. The pool then starts worker threads on demand up to
        /// 68 without its usual gradual thread injection.
        /// </summary>
        private static void UpdateThreadPoolSize()
        {
            ThreadPool.GetMinThreads(out var minWorkerThreads, out var minIOThreads);
            Log.Info(LogModule.DeviceOptimizer, "UpdateMinThreadPoolSize: " +
                                                minWorkerThreads + " -> " +
                                                (minWorkerThreads + 60));
            ThreadPool.SetMinThreads(minWorkerThreads + 60, minIOThreads);
        }

        /// <summary>
        /// The Database module is registered only if it is not already present; the Services module
        /// is always registered and initialized. Errors are logged and swallowed, so the caller
        /// carries on and a later Resolve of a service may fail instead.
        /// </summary>
        private static void InitializeServices(IUnityContainer container)
        {
            try
            {
                Log.Verbose(LogModule.General, "Initializing services: Database");
                if (!container.IsRegistered<IModule>(typeof(Host.Database.Module).FullName))
                    container
                        .RegisterType<IModule, Host.Database.Module>(typeof(Host.Database.Module).FullName,
                            new ContainerControlledLifetimeManager())
                        .Resolve<IModule>(typeof(Host.Database.Module).FullName).Initialize();

                Log.Verbose(LogModule.General, "Initializing services: Misc");
                container.RegisterType<IModule, Host.Services.Module>(typeof(Host.Services.Module).FullName,
                            new ContainerControlledLifetimeManager())
                        .Resolve<IModule>(typeof(Host.Services.Module).FullName).Initialize();
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.DeviceOptimizer, "Initializing services error: " + ex.Message);
            }
        }

        /// <summary>
        /// ExceptionObject is not guaranteed to be an Exception, so other thrown objects are
        /// wrapped using their ToString text before the error report is created.
        /// </summary>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var ex = e.ExceptionObject as Exception;
            if (ex == null)
                ex = new Exception(e.ExceptionObject.ToString());

            Log.Error(LogModule.GeneralCommon, "Unhandled exception: " + ex.Message);
            CommonFunctions.CreateErrorReport(ex, "SystemSpeedup", true);
        }

        /// <summary>
        /// args[1] is a UTF-8 file with one shortcut path per line; the file is rewritten in place,
        /// keeping only shortcuts whose target still does not exist. Exits 0 on success, -1 when
        /// the file is missing, -2 on any read or write error.
        /// </summary>
        private static void ProcessValidShortcutCmd(string[] args)
        {
            if (args.Length < 2 || !File.Exists(args[1]))
            {
                Log.Error(LogModule.GeneralCommon, "Unable to find shortcut tmp file");
                Environment.Exit(-1);
            }

            try
            {
                // One path per line; an empty file gives zero entries and is rewritten as empty.
                var invalidShortcuts = File.ReadAllLines(args[1], Encoding.UTF8);
                Log.Info(LogModule.GeneralCommon, "Got " + invalidShortcuts.Length + " invalid shortcuts to check");

                var stillInvalidShortcuts = invalidShortcuts.Where(shortcut =>
                    !ShortCut.ShortcutTargetExists(shortcut)).ToList();
                Log.Info(LogModule.GeneralCommon, "There are still " + stillInvalidShortcuts.Count + " invalid shortcuts");

                File.WriteAllLines(args[1], stillInvalidShortcuts, Encoding.UTF8);

                Environment.Exit(0);
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.GeneralCommon, "Unknown error checking shortcuts: " + ex.Message);
                Environment.Exit(-2);
            }
        }

        /// <summary>
        /// Expects args[1] as the operation and args[2] as the uninstall information passed to the
        /// backend; the process always ends through Environment.Exit with the resulting code.
        /// </summary>
        private static void ProcessUninstaller(string[] args)
        {
            if (args.Length < 3)
            {
                Log.Error(LogModule.GeneralCommon, "Invalid uninstall arguments specified");
                Environment.Exit(-1);
            }

            using (_container = new UnityContainer())
            {
                InitializeServices(_container);
                UpdateThreadPoolSize();
                var uninstallerBackend = _container.Resolve<IUninstallerBackend>();

                // Stays -1 unless a backend call returns, so an unsupported operation or an
                // exception exits with -1.
                int returnCode = -1;
                string cmd = args[1];
                string uninstallInfo = args[2];

                try
                {
                    // Fixed pauses of one second before and two seconds after the backend call.
                    System.Threading.Thread.Sleep(1000);
                    Log.Verbose(LogModule.GeneralCommon, "Running uninstaller (" + cmd + ") with " + uninstallInfo);

                    if (cmd == "-uninstall" || cmd == "-repair" || cmd == "-modify")
                    {
                        returnCode = uninstallerBackend.RunUninstaller(uninstallInfo);
                    }
                    else if (cmd == "-uninstallstoreapp")
                    {
                        // The backend's bool is turned into an exit code: true gives 0, false
                        // gives -1.
                        returnCode = uninstallerBackend.UninstallWindowsStoreApp(uninstallInfo) ? 0 : -1;
                    }
                    else
                    {
                        Log.Error(LogModule.GeneralCommon, "Unsupported uninstallation operation: " + cmd);
                        Environment.Exit(returnCode);
                    }

                    System.Threading.Thread.Sleep(2000);
                    Log.Info(LogModule.GeneralCommon, $"Finished running uninstaller ({cmd}), terminating with code {returnCode}");
                }
                catch (Exception ex)
                {
                    Log.Error(LogModule.GeneralCommon, "Error running uninstaller (" + cmd + ") with " + uninstallInfo + ": " + ex.GetType().Name + " " + ex.Message);
                }

                Environment.Exit(returnCode);
            }
        }

        /// <summary>
        /// Writes the recycle bin scan result to the path in args[1]; exits 0 on success and -1 on
        /// failure or a missing path.
        /// </summary>
        private static void ProcessScanRecycleBinCmd(string[] args)
        {
            if (args.Length < 2 || string.IsNullOrWhiteSpace(args[1]))
            {
                Log.Error(LogModule.GeneralCommon, "Result tmp file is invalid");
                Environment.Exit(-1);
            }

            using (_container = new UnityContainer())
            {
                InitializeServices(_container);

                // The backend registered as "Recycle" is cast to the concrete type because
                // ScanRecycleBin is not on ICleanerBackend; if a different type were registered,
                // the cast would throw and Main's catch would exit with -42.
                var success = ((RecycleBinCleanerBackend)_container.Resolve<ICleanerBackend>("Recycle")).ScanRecycleBin(args[1]);
                if (!success)
                {
                    Log.Error(LogModule.GeneralCommon, "Error while scanning recycle bin");
                }

                Environment.Exit(success ? 0 : -1);
            }
        }

        /// <summary>
        /// Runs a boot-entry analysis and writes the resulting entries to the file in args[1], one
        /// per line. args[2] may give a session id; if it is absent or not an integer, the current
        /// user's session is detected.
        /// </summary>
        private static void ProcessScanStartupEntries(string[] args)
        {
            if (args.Length < 2)
            {
                Log.Error(LogModule.GeneralCommon, "No results file specified");
                Environment.Exit(-1);
            }

            using (_container = new UnityContainer())
            {
                InitializeServices(_container);
                UpdateThreadPoolSize();
                Log.Info(LogModule.General, "Creating session file for current user");

                int sessionId;
                if (args.Length < 3 || !int.TryParse(args[2], out sessionId))
                {
                    sessionId = GlobalFunctions.DetectCurrentUserSessionId();
                }

                Utils.CreateSessionFileForUserIfNotExists(sessionId);

                Log.Info(LogModule.GeneralCommon, "Analyzing boot entries");
                var analyzer = _container.Resolve<IBootScanServiceHost>();
                analyzer.Analyze(new BootScanAnalyzeArgs
                {
                    SessionId = sessionId,
                    FromBootWatch = false,
                    ForceProtection = false
                });

                // Analyze only starts the work; the status is polled every 250 ms until it reports
                // Finished, with no timeout.
                do
                    System.Threading.Thread.Sleep(250);
                while (analyzer.GetStatus().Response != EResponse.Finished);

                Log.Info(LogModule.GeneralCommon, "Retrieving all boot entries");
                var store = _container.Resolve<IBootStoreServiceHost>();
                var itemList = store.GetItems(new BootStoreGetClearItemsArgs
                {
                    Location = BootStoreLocation.Proactive
                });
                // Any response other than Result ends the process with -1 and no output file is
                // written.
                if (itemList.Response != EResponse.Result)
                {
                    Log.Warning(LogModule.GeneralCommon, "No boot entries received");
                    Environment.Exit(-1);
                    return;
                }

                Log.Info(LogModule.GeneralCommon, "Exporting all boot entries to " + args[1]);
                var result = new List<string>();

                foreach (var itemId in itemList.ItemIds)
                {
                    var item = store.GetItem(new BootStoreGetDeleteArgs
                    {
                        Location = BootStoreLocation.Proactive,
                        ItemId = itemId
                    });

                    // Entries whose fetch fails or that do not pass IsSafeBootItem are left out,
                    // so the file may hold fewer lines than there are item ids.
                    if (item.Response == EResponse.Result && CleanerCommonUtils.IsSafeBootItem(item.Item))
                    {
                        // Line format is Id;Title;TargetIcon;OriginalState;OptimizedState;Kind,
                        // separated by semicolons.
                        result.Add($"{item.Item.Id};{item.Item.Title};{item.Item.TargetIcon};{item.Item.OriginalState};{item.Item.OptimizedState};{item.Item.Kind}");
                    }
                }

                // Lines are joined without a trailing newline; with no matching entries an empty
                // file is written. The method then returns normally, so the process ends with exit
                // code 0.
                File.WriteAllText(args[1], string.Join(Environment.NewLine, result), Encoding.UTF8);
                Log.Info(LogModule.GeneralCommon, $"Finished with {result.Count} boot entries");
            }
        }

        /// <summary>
        /// args[1] is a semicolon-separated list of item ids; each one found in the Proactive store
        /// is set to its stored OptimizedState. The session id is always detected here and is never
        /// read from the arguments.
        /// </summary>
        private static void ProcessOptimizeStartupEntries(string[] args)
        {
            if (args.Length < 2)
            {
                Log.Error(LogModule.GeneralCommon, "No items to optimized specified");
                Environment.Exit(-1);
            }

            using (_container = new UnityContainer())
            {
                InitializeServices(_container);
                UpdateThreadPoolSize();

                // For example "12;x;7" gives three parts: 12 and 7 are fetched, and "x" is logged
                // as invalid and skipped.
                var itemIdSplit = args[1].Split(';');
                Log.Info(LogModule.GeneralCommon, $"Items to optimize: {itemIdSplit.Length}");

                var sessionId = GlobalFunctions.DetectCurrentUserSessionId();
                var optimizer = _container.Resolve<IBootApplyServiceHost>();
                var store = _container.Resolve<IBootStoreServiceHost>();

                List<BootApplyOptimizeItem> items = new List<BootApplyOptimizeItem>();
                foreach (var itemIdStr in itemIdSplit)
                {
                    if (!int.TryParse(itemIdStr, out var itemId))
                    {
                        Log.Warning(LogModule.GeneralCommon, "Invalid id: " + itemIdStr);
                        continue;
                    }

                    Log.Info(LogModule.GeneralCommon, $"Fetching item {itemId}");
                    var item = store.GetItem(new BootStoreGetDeleteArgs
                    {
                        Location = BootStoreLocation.Proactive,
                        ItemId = itemId
                    });
                    if (item.Response == EResponse.Result)
                    {
                        Log.Info(LogModule.GeneralCommon, $"Adding item {itemId}");
                        items.Add(new BootApplyOptimizeItem
                        {
                            Id = itemId,
                            NewState = item.Item.OptimizedState
                        });
                    }
                }

                Log.Info(LogModule.GeneralCommon, "Optimizing items...");
                // Sent even when no ids were valid, in which case Items is empty; no restore point
                // is created.
                optimizer.Optimize(new BootApplyOptimizeArgs
                {
                    SessionId = sessionId,
                    CreateRestorePoint = false,
                    RestorePointName = string.Empty,
                    Items = items,
                    Mode = BootOptimizeMode.Backup,
                    Origin = ChangeOrigin.ConsoleCleaner
                });

                // Optimize only starts the work; the status is polled every 500 ms until it
                // reports Finished, with no timeout.
                while (optimizer.GetStatus().Response != EResponse.Finished)
                    Thread.Sleep(500);

                Log.Info(LogModule.GeneralCommon, "Optimizing items...Finished");
            }
        }

        /// <summary>
        /// Checks the executable and its companion DLLs in the application folder with
        /// AssemblyLoadVerifier against two accepted publisher names; false makes Main exit with
        /// -1.
        /// </summary>
        private static bool VerifyAssemblies()
        {
            var assemblies = new ReadOnlyCollection<string>(new List<string>
            {
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.SystemSpeedup.Core.DeviceOptimization.exe"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.Optimizer.Common.Tools.dll"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.Optimizer.Common.Native.dll"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.SystemSpeedup.Core.Common.Library.dll"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.SystemSpeedup.Core.Host.Database.dll"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.SystemSpeedup.Core.Host.Interfaces.dll"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.SystemSpeedup.Core.Host.Services.dll"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.SystemSpeedup.Core.Services.Interface.dll"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.SystemSpeedup.Infrastructure.Common.dll"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes.dll"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.SystemSpeedup.Infrastructure.Database.dll"),
            });
            using (var verifier = new AssemblyLoadVerifier(AppDomain.CurrentDomain, Process.GetCurrentProcess().ProcessName, new[] { "Dalrotia Operations GmbH & Co. KG", "Dalrotia Operations GmbH" }))
            {
                if (!verifier.LockAndVerifyAssemblies(assemblies))
                {
                    Log.Error(LogModule.Utils, "File signature verification failed");
                    return false;
                }
            }

            return true;
        }
    }
}
