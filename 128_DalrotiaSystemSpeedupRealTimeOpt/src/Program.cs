/*
 * Starts the real-time optimizer as a single background process that changes other processes'
 * priorities and restores them on shutdown. The static constructor and Main run the startup checks
 * in order: assembly verification, raising its own priority, creating a machine-wide shutdown
 * event, the registry enable flag, command-line switches, a single-instance guard and a
 * conflicting-software scan. Main then builds a Unity container of singletons and starts a watcher
 * thread that blocks on the shutdown event. It starts ETW tracing and writes a registry marker.
 * Whoever sets the shared event triggers RestoreAndExit, which resets every tracked process to its
 * defaults, saves the knowledge base, clears the marker and ends the process.
 */
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Common.Tools.FileAuthentication;
using Dalrotia.SystemSpeedup.Core.Common.Library.FileAuthentication;
using Dalrotia.Optimizer.Common.Tools.OptimizerHostClient;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.Core;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.DecisionMaker;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.ETW;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.SensorsInterfaces;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.Utilities;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.Optimization;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using Dalrotia.SystemSpeedup.Core.Host.Services;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.Strategies;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.RealTimeOptimizer
{
    public class Program
    {
        /// <summary>
        /// Runs before the first statement of Main, so a failed check ends the process before
        /// Main's setup, including Log.Init, happens.
        /// </summary>
        static Program()
        {
            // Called first, ahead of the assembly checks below.
            StartupDllSearchPath.SecureOrder();

            // don't run if assemblies are manipulated
            if (!StartupAssemblyLoadVerifier.VerifyCommonTools() || !StartupAssemblyLoadVerifier.VerifyAssembly("Dalrotia.SystemSpeedup.Core.Host.Interfaces.dll"))
            {
                Environment.Exit(-1);
            }
        }

        private static void Main(string[] args)
        {
            // Registered first so that a failure in any later startup step is still reported; the
            // handler uses a null-conditional Set because the shutdown event may not exist yet.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            Log.Init("Speedup", "SystemSpeedup", "");
            // Exits with -42 if any listed file fails verification.
            VerifyAssemblies();

            IncreaseProcessPriorities();
            // Must come before the enable check and the -stop switch, because both of them set
            // this event.
            CreateGlobalShutdownEvent();

            // stop if software has never been activated
            if (!Convert.ToBoolean(RegistryHelper.ReadInteger(Core.Utilities.Constants.RegistryBasePath, "Enabled", 0)))
            {
                Log.Spam(LogModule.RealTimeOptimizer, "RegKey not set, stopping application");
                // The event is named and global, so setting it also signals any other running
                // instance waiting on it to restore and exit.
                _shutdownEventHandle.Set();
                Environment.Exit(0);
            }

            Log.Spam(LogModule.RealTimeOptimizer, "Command line: " + Environment.CommandLine);
            // commandline parsing
            if (args.Length != 0)
            {
                // Only the first argument is examined; any further arguments are ignored.
                switch (args[0])
                {
                    case "-stop":
                        CmdStopRealTimeOptimizer();
                        break;
                    case "-client":
                        // After the client is launched, break lets Main fall through into the
                        // normal startup below.
                        CmdStartRealTimeOptimizerClient();
                        break;
                    case "-norestore":
                        // Makes startup delete the crash restore marker and file further down
                        // instead of keeping them.
                        RestoreAfterUnexpectedTermination = false;
                        break;
                    default:
                        Log.Error(LogModule.General, "Unsupported argument: " + args[0]);
                        break;
                }
            }

            // The -stop and -client switches run before this guard, so they still work while
            // another instance is running; a second normal start exits here with code 0.
            _singleInstance = new SingleInstance("Dalrotia.SystemSpeedup.RealTimeOptimizer", true);
            if (!_singleInstance.IsFirst)
            {
                Log.Spam(LogModule.RealTimeOptimizer, "RealTimeOptimizer is already running, exiting...");
                Environment.Exit(0);
            }

            // May end the process with code -2.
            DetectIncompatibleSoftware();
            UpdateThreadPoolSize();

            // Must run before DeleteCrashRestoreData and anything else that resolves from
            // _container.
            InitContainer();

            // Delete crash restore data if not configured
            if (!RestoreAfterUnexpectedTermination)
            {
                DeleteCrashRestoreData();
            }

            // Started before StartOptimization so that a shutdown signalled during startup is
            // still handled. RestoreAndExit ends with Environment.Exit, which also ends Main's
            // thread blocked on ReadLine.
            new Thread(() =>
            {
                _shutdownEventHandle.WaitOne();
                RestoreAndExit();
            }).Start();
            StartOptimization();

            // Store that RTO was running in registry
            var registryBackend = _container.Resolve<IRegistryBackend>();
            // Written only after optimization has started and removed only by
            // DeleteCrashRestoreData. A value left behind therefore means the process ended
            // without completing RestoreAllProcessesToDefault.
            registryBackend.SetValue(_crashRegKey, "Restore", 1, Microsoft.Win32.RegistryValueKind.DWord, false);

            // ReadLine returns on a line of input or when standard input reaches end of stream,
            // returning null.
            Console.ReadLine(); // just block here

            // Wakes the watcher thread, which performs the restore and exits the process.
            _shutdownEventHandle.Set();
        }

        private static void CmdStopRealTimeOptimizer()
        {
            Log.Spam(LogModule.RealTimeOptimizer, "-stop: Stopping RealTimeOptimizer...");
            _shutdownEventHandle.Set();
            Environment.Exit(0);
        }

        private static void CmdStartRealTimeOptimizerClient()
        {
            Log.Spam(LogModule.RealTimeOptimizer,
                "-client: Starting RealTime.Client");
            // The client executable is looked up in the same directory as this executable.
            string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string fullClientPath = Path.Combine(path,
                "Dalrotia.SystemSpeedup.RealTime.Client.exe");
            Log.Spam(LogModule.RealTimeOptimizer, "fullClientPath: " + fullClientPath);
            int sessionId = GlobalFunctions.DetectCurrentUserSessionId();
            // The client is started through the host service only when the detected user session
            // differs from this process's session; in the same session nothing is launched.
            if (sessionId != Process.GetCurrentProcess().SessionId)
            {
                var client = new OptimizerHostCommandsClient();
                if (client.Connect())
                {
                    string procId = client.CreateUniqueProcId("SystemSpeedupStartRTOClient");
                    client.StartProcess(procId, fullClientPath, "", sessionId);
                    client.Disconnect();
                }
            }
        }

        /// <summary>
        /// The Global\ prefix puts the name in the machine-wide namespace, and the Everyone
        /// full-control rule lets processes of other accounts and sessions open and set it. If the
        /// event already exists, the constructor opens it, and dummyresult (createdNew) is ignored.
        /// Either way every instance shares the same manual-reset event.
        /// </summary>
        private static void CreateGlobalShutdownEvent()
        {
            EventWaitHandleAccessRule everyone = new EventWaitHandleAccessRule(
                new SecurityIdentifier(WellKnownSidType.WorldSid, null), EventWaitHandleRights.FullControl,
                AccessControlType.Allow);

            EventWaitHandleSecurity security = new EventWaitHandleSecurity();
            security.AddAccessRule(everyone);

            _shutdownEventHandle = new EventWaitHandle(false, EventResetMode.ManualReset,
                @"Global\" + "Dalrotia.SystemSpeedup.RealTimeOptimizer.ShutdownEvent", out bool dummyresult, security);
        }

        private static void IncreaseProcessPriorities()
        {
            NativeProcess myself = new NativeProcess(Core.Utilities.NativeMethods.GetCurrentProcessId());
            Log.Spam(LogModule.RealTimeOptimizer,
                "Starting RealTimeOptimizer... (prio: " + myself.Priority + " | io prio: " +
                myself.GetIoPriority()
                + ")");
            // High priority class for CPU scheduling, while IO priority is set to Normal.
            myself.SetPriorityClass(PriorityClass.High);
            myself.SetIoPriority(ProcessIoPriority.Normal);
            Log.Spam(LogModule.RealTimeOptimizer, "Increased own priorities");
        }

        private static void VerifyAssemblies()
        {
            // Each listed file must pass LockAndVerifyAssemblies against the given publisher
            // names; any failure logs a security error and exits with -42.
            TaskFactory.Start(MethodBase.GetCurrentMethod().Name, () =>
            {
                var assemblyPaths = new ReadOnlyCollection<string>(new List<string>
                {
                    Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.Optimizer.Common.Tools.dll"),
                    Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                        "Dalrotia.SystemSpeedup.Core.Common.Library.dll"),
                    Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                        "Dalrotia.SystemSpeedup.Core.Host.Interfaces.dll"),
                    Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.SystemSpeedup.Core.Host.Services.dll"),
                    Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                        "Dalrotia.SystemSpeedup.RealTime.Client.exe")
                });

                using (var assemblyLoadVerifier = new AssemblyLoadVerifier(AppDomain.CurrentDomain,
                    Process.GetCurrentProcess().ProcessName, new[] {"Dalrotia Operations GmbH & Co. KG", "Dalrotia Operations GmbH"}))
                {
                    if (!assemblyLoadVerifier.LockAndVerifyAssemblies(assemblyPaths))
                    {
                        Log.Error(LogModule.Security, "File signature verification failed");
                        Environment.Exit(-42);
                    }
                }
            });
        }

        /// <summary>
        /// On Windows 8 or later the check is skipped entirely.
        /// </summary>
        private static void DetectIncompatibleSoftware()
        {
            if (GlobalFunctions.IsWin8OrHigher())
            {
                return;
            }

            Log.Info(LogModule.General, "Searching for incompatible software...", false);

            // Matching is case-insensitive because both keywords and folder paths are lowercased
            // before comparison.
            string[] dangerousWords = new[] {"lexware", "ubisoft", "vmware"}.Select(n => n.ToLowerInvariant()).ToArray();
            string[] programFolders = Directory
                .EnumerateDirectories(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles))
                .Union(Directory.EnumerateDirectories(
                    Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86))).Select(pf => pf.ToLowerInvariant())
                .ToArray();
            // Holds the matched keywords, not the folder paths. For example, with keyword "abc"
            // and a folder "c:\program files\abc suite", the keyword "abc" is collected, since
            // IndexOf finds it anywhere in the full path.
            string[] dangerousFolders = dangerousWords.Where(s => programFolders.Any(pf => pf.IndexOf(s) >= 0)).ToArray();

            if (dangerousFolders.Any())
            {
                Log.Error(LogModule.General,
                    "RealtimerOptimizer detected software that potentially conflicts with NTKernelLogger session:\n " +
                    string.Join(", ", dangerousFolders) + " \n...shutting down");
                Environment.Exit(-2);
            }
            else
            {
                Log.Info(LogModule.General, "No incompatible software found", false);
            }
        }

        /// <summary>
        /// Resolving the decision maker first creates its singleton before the trace sessions begin
        /// producing events.
        /// </summary>
        private static void StartOptimization()
        {
            Log.Spam(LogModule.RealTimeOptimizer, "Starting optimization...");
            _container.Resolve<IDecisionMaker>(); // Make sure the decision maker is instantiated
            _container.Resolve<IEventTracing>().StartTraceSessions();

            Log.Spam(LogModule.RealTimeOptimizer, "Started optimization...");
        }

        /// <summary>
        /// Order matters: sensors are unsubscribed before tracing stops, and defaults are restored
        /// while the knowledge base is still alive. The database is saved before the container is
        /// disposed, and disposing the container also disposes the disposable singletons it
        /// created.
        /// </summary>
        private static void RestoreAndExit()
        {
            Log.Spam(LogModule.RealTimeOptimizer, "Stopping RealTimeOptimizer");
            if (Core.Utilities.Constants.LogProcessTree)
            {
                _container.Resolve<IKnowledgeBase>().LogProcessTree();
            }

            // Restore all running processes to default
            Log.Spam(LogModule.RealTimeOptimizer, "Restoring active optimizations");
            // unsubscribe my sensors before I stop the eventTracing...
            _container.Resolve<IDecisionMaker>().UnsubFromSensors();
            // ... because I use his EventTracingCleanup method here...
            _container.Resolve<IEventTracing>().StopTraceSessions();
            // ... knowledgeBase is needed here
            RestoreAllProcessesToDefault(_container.Resolve<IKnowledgeBase>());

            _container.Resolve<IKnowledgeBase>().SaveDBToFile();

            _container.Dispose();
            Log.Spam(LogModule.RealTimeOptimizer, "Exiting...");
            Environment.Exit(0);
        }

        /// <summary>
        /// Resets priority, IO priority and affinity to the defaults recorded per process.
        /// Processes without info or flagged Exclude are skipped.
        /// </summary>
        private static void RestoreAllProcessesToDefault(IKnowledgeBase knowledgeBase)
        {
            Log.Spam(LogModule.RealTimeOptimizer, "Restoring all processes to default");
            var processPrioOptimization = _container.Resolve<ProcessPriorityOptimization>();
            var processIoPrioOptimization = _container.Resolve<IoPriorityOptimization>();
            var processorAffinityOptimization = _container.Resolve<ProcessorAffinityOptimization>();

            var pids = knowledgeBase.GetRunningPids();

            foreach (int pid in pids)
            {
                ProcInfo info = knowledgeBase.GetProcInfo(pid);
                if (info != null && !info.HasFlag(Flags.Exclude))
                {
                    // Each process is reset inside its own try, so one failure is logged as a
                    // warning and the loop moves on to the next pid.
                    try
                    {
                        processPrioOptimization.Execute(info, info.ProcessPriorityDefault);
                        processIoPrioOptimization.Execute(info, info.ProcessIoPriorityDefault);
                        processorAffinityOptimization.Execute(info, info.ProcessorAffinityDefault);
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(LogModule.RealTimeOptimizer, "RestoreAllProcessesToDefault() exception: " + ex.Message);
                    }
                }
            }

            Log.Spam(LogModule.RealTimeOptimizer, "Restored all processes to default, removing registry restore key");
            // Runs even if some processes failed to reset, so the crash marker is cleared after
            // every completed pass.
            DeleteCrashRestoreData();
        }

        /// <summary>
        /// Called at startup when -norestore is given and at the end of every restore pass. It
        /// removes both the registry marker and the crash restore database file.
        /// </summary>
        private static void DeleteCrashRestoreData()
        {
            try
            {
                var registryBackend = _container.Resolve<IRegistryBackend>();
                registryBackend.DeleteValue(_crashRegKey, "Restore", false);
                Log.Spam(LogModule.RealTimeOptimizer, "RestoreRegKey deleted");


                // If the registry delete throws, this file step is skipped, because both steps
                // share one try block; errors are only logged at Spam level.
                var knowledgeBase = _container.Resolve<IKnowledgeBase>();
                if (File.Exists(knowledgeBase.CrashRestoreKnowledgeBasePath))
                {
                    File.Delete(knowledgeBase.CrashRestoreKnowledgeBasePath);
                    Log.Spam(LogModule.RealTimeOptimizer, "CrashRestoreDB deleted");
                }
            }
            catch (Exception ex)
            {
                Log.Spam(LogModule.RealTimeOptimizer,
                    "Error deleting restoreRegKey or crashRestoreFile: " + ex.Message);
            }
        }

        /// <summary>
        /// WaitOne(0) polls without blocking; once the manual-reset event is set this stays true.
        /// The method requires CreateGlobalShutdownEvent to have run.
        /// </summary>
        public static bool IsShutdownHandleSet()
        {
            return _shutdownEventHandle.WaitOne(0);
        }

        /// <summary>
        /// Raises only the minimum worker thread count, so the pool creates threads on demand
        /// without its ramp-up delay. For example, a minimum of 8 becomes 58, while the completion
        /// port minimum stays unchanged.
        /// </summary>
        private static void UpdateThreadPoolSize()
        {
            Log.Spam(LogModule.RealTimeOptimizer, "Increasing threadpool size");

            int minimumWorkerThreadsCount;
            int minimumCompletionPortThreadsCount;
            var threadsCountToAdd = 50;
            ThreadPool.GetMinThreads(out minimumWorkerThreadsCount, out minimumCompletionPortThreadsCount);
            ThreadPool.SetMinThreads(minimumWorkerThreadsCount + threadsCountToAdd, minimumCompletionPortThreadsCount);
        }

        /// <summary>
        /// Setting the event hands shutdown to the watcher thread, which restores processes before
        /// the process ends.
        /// </summary>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = (Exception) e.ExceptionObject;
            Log.Error(LogModule.RealTimeOptimizer, "Unhandled exception: " + ex.Message);
            CommonFunctions.CreateErrorReport(ex, "SystemSpeedup", true);
            _shutdownEventHandle?.Set();
        }

        /// <summary>
        /// Every registration uses ContainerControlledLifetimeManager, so each type resolves to one
        /// shared instance per container.
        /// </summary>
        private static void InitContainer()
        {
            Log.Spam(LogModule.RealTimeOptimizer, "Setting up container");
            _container = new UnityContainer();

            // ETW
            _container.RegisterType<IEventTracing, EventTracing>(new ContainerControlledLifetimeManager());

            // sensors
            _container.RegisterType<ISensor, Core.Sensors.CpuSensor>("CpuSensor", new ContainerControlledLifetimeManager());

            _container.RegisterType<ISensor, Core.Sensors.DiskSensor>("DiskSensor",
                new ContainerControlledLifetimeManager());
            _container.RegisterType<ISensor, Core.Sensors.RamSensor>("RamSensor", new ContainerControlledLifetimeManager());
            _container.RegisterType<ISensor, Core.Sensors.ProcessSensor>("ProcessSensor",
                new ContainerControlledLifetimeManager());
            _container.RegisterType<ISensor, Core.Sensors.UserInputSensor>("UserInputSensor",
                new ContainerControlledLifetimeManager());

            // Optimization
            _container.RegisterType<IDecisionMaker, Core.DecisionMaker.DecisionMaker>(new ContainerControlledLifetimeManager());
            _container.RegisterType<IKnowledgeBase, KnowledgeBase>(new ContainerControlledLifetimeManager());
            _container.RegisterType<ComputerInfoWrapper, ComputerInfoWrapper>(new ContainerControlledLifetimeManager());

            // Optimizations
            _container.RegisterType<IoPriorityOptimization, IoPriorityOptimization>(new ContainerControlledLifetimeManager());
            _container.RegisterType<ProcessorAffinityOptimization, ProcessorAffinityOptimization>(new ContainerControlledLifetimeManager());
            _container.RegisterType<ProcessPriorityOptimization, ProcessPriorityOptimization>(new ContainerControlledLifetimeManager());
            _container.RegisterType<WorkingSetOptimization, WorkingSetOptimization>(new ContainerControlledLifetimeManager());

            _container.RegisterType<StrategyHelper, StrategyHelper>(new ContainerControlledLifetimeManager());

            _container.RegisterType<IStrategy, StrategyProcessStart>("StrategyProcessStart",
                new ContainerControlledLifetimeManager());
            _container.RegisterType<IStrategy, StrategyProcessForegroundChange>("StrategyForegroundChange",
                new ContainerControlledLifetimeManager());
            _container.RegisterType<IStrategy, StrategyProcessPriorityChange>("StrategyProcessPriorityChange",
                new ContainerControlledLifetimeManager());
            _container.RegisterType<IStrategy, StrategyIoPriorityChange>("StrategyIoPriorityChange",
                new ContainerControlledLifetimeManager());
            _container.RegisterType<IStrategy, StrategyProcessorAffinityChange>("StrategyProcessorAffinityChange",
                new ContainerControlledLifetimeManager());
            _container.RegisterType<IStrategy, StrategyProcessRegistryFlagsChange>("StrategyProcessRegistryFlagsChange",
                new ContainerControlledLifetimeManager());

            _container.RegisterType<IRegistryBackend, RegistryBackend>(new ContainerControlledLifetimeManager());
            _container.RegisterType<SharedMemory, SharedMemory>(new ContainerControlledLifetimeManager());
        }

        #region Members

        /// <summary>
        /// Built by InitContainer; RestoreAndExit disposes it as its last step before exiting.
        /// </summary>
        private static UnityContainer _container;
        /// <summary>
        /// Created in CreateGlobalShutdownEvent and shared across processes by name; it stays null
        /// until then.
        /// </summary>
        private static EventWaitHandle _shutdownEventHandle;
        /// <summary>
        /// Kept in a static field so the single-instance object stays referenced for the process
        /// lifetime.
        /// </summary>
        private static SingleInstance _singleInstance;

        /// <summary>
        /// Registry key holding the Restore marker that Main sets and DeleteCrashRestoreData
        /// removes.
        /// </summary>
        private static string _crashRegKey = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Dalrotia\\Speedup\\RTO";

        /// <summary>
        /// True by default; only the -norestore switch sets it false, which makes startup discard
        /// crash restore data.
        /// </summary>
        public static bool RestoreAfterUnexpectedTermination = true;
        #endregion
    }
}
