/*
 * A command-line maintenance executable that runs one task, chosen by its first argument, and then
 * exits. The static constructor sets the DLL search order, hooks the crash handler and checks one
 * library before Main runs. Main then starts logging, checks the signatures of the listed
 * assemblies and dispatches to a task method. Every task except SendMixpanelEvent first takes a
 * named single-instance guard and returns at once if another process holds it. Several tasks then
 * build a container from Utils.NewContainer, resolve the service hosts they need, and dispose the
 * container before the guard is released. Registry values under GlobalDefinitions.RegKey decide
 * the Spotlight-mode paths, which skip or shorten some tasks.
 */
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Common.Tools.FileAuthentication;
using Dalrotia.SystemSpeedup.Core.Common.Library.FileAuthentication;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Host.Services;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Maintenance.Tasks;
using Microsoft.Practices.Unity;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;

namespace Dalrotia.SystemSpeedup.Maintenance
{
    /// <summary>
    /// The class keeps no fields. All state lives in the registry, the log and the per-task
    /// containers, so each process run starts fresh.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Runs once before Main because Main is a static member of this class, so these three
        /// steps come before logging setup and argument handling.
        /// </summary>
        static Program()
        {
            // Called first, ahead of the handler registration and the library check, so its effect
            // is in place before either of them runs.
            StartupDllSearchPath.SecureOrder();

            // Hooked before any task runs, so exceptions that escape Main's own catch, such as
            // ones thrown on other threads, still reach the error report.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            // The failure goes to the Windows event log rather than Log because Log.Init has not
            // run yet. A failure ends the process before Main starts.
            if (!StartupAssemblyLoadVerifier.VerifyCommonTools())
            {
                EventLog.WriteEntry("Dalrotia File Signature Verification", "Dalrotia.Optimizer.Common.Tools.dll is not a valid assembly.", EventLogEntryType.Error);
                // This is the same exit code Main uses when VerifyAssemblies fails, so both
                // signature failures look alike to the caller.
                Environment.Exit(-42);
            }
        }

        /// <summary>
        /// The caller sees exit code 0 after any switch, known or unknown, and -1 when no argument
        /// was given. A failed signature check gives -42. After an exception is caught below, Main
        /// returns normally instead of calling Environment.Exit.
        /// </summary>
        private static void Main(string[] args)
        {
            try
            {
                // Drops the first character of the switch to build the log instance label, so
                // "-heartbeat" becomes "Task: heartbeat". With no arguments the label is empty.
                var logInstanceInfo = args.Length > 0 ? $"Task: {args[0].Substring(1)}" : "";
                Log.Init("Speedup", "SystemSpeedup", logInstanceInfo);
                CommonFunctions.SetEnglishCulture();

                // Comes after Log.Init so that VerifyAssemblies can log a failed check before the
                // process exits.
                if (!VerifyAssemblies())
                {
                    Environment.Exit(-42);
                }

                if (args.Length > 0)
                {
                    Log.Verbose(LogModule.MNT, string.Format("Started with args: {0}", string.Join(" ", args)));
                    // Matching is exact and case-sensitive, and the leading dash is part of each
                    // case label.
                    switch (args[0])
                    {
                        case "-validatelicense":
                            ValidateLicense();
                            break;
                        case "-sessionlogon":
                            // A missing session number is passed as -1, which SessionLogon
                            // replaces with the detected current session. A non-numeric second
                            // argument makes Convert.ToInt32 throw, and the catch below handles
                            // it.
                            SessionLogon(args.Length > 1 ? Convert.ToInt32(args[1]) : -1);
                            break;
                        case "-sessionlogoff":
                            SessionLogoff(args.Length > 1 ? Convert.ToInt32(args[1]) : -1);
                            break;
                        case "-minutelytasktrigger":
                            MinutelyTaskTrigger();
                            break;
                        case "-hourlytasktrigger":
                            HourlyTaskTrigger();
                            break;
                        case "-heartbeat":
                            Heartbeat();
                            break;
                        case "-restorebootoptimizer":
                            RestoreBootOptimizer();
                            break;
                        case "-applybootoptimizer":
                            // Both boot optimizer switches call InitBootOptimizer and so share its
                            // single-instance name, which means an apply run and an init run
                            // exclude each other. Only the forceProtection flag differs.
                            InitBootOptimizer(true);
                            break;
                        case "-initbootoptimizer":
                            InitBootOptimizer(false);
                            break;
                        case "-writesessionfile":
                            WriteSessionFile();
                            break;
                        case "-createrestorepoint":
                            CreateRestorePoint();
                            break;
                        case "-ameupdated":
                            // These three switches map to the status words UpdateAmeStatus
                            // compares against. Any other word would write nothing and only send
                            // the status.
                            UpdateAmeStatus("update");
                            break;
                        case "-ameinstalled":
                            UpdateAmeStatus("install");
                            break;
                        case "-ameuninstalled":
                            UpdateAmeStatus("uninstall");
                            break;
                        case "-sendmixpanelevent":
                            SendMixpanelEvent();
                            break;
                        case "-removepowerschemes":
                            RemovePowerSchemes();
                            break;
                        case "-startoptimizerhost":
                            StartOptimizerHost();
                            break;
                        case "-updatespotlight":
                            UpdateSpotlight();
                            break;
                        default:
                            {
                                // An unknown switch is only logged and then falls through to the
                                // exit with code 0 below.
                                Log.Error(LogModule.MNT, "Unsupported argument: " + args[0]);
                                break;
                            }
                    }
                    // Reached after every case, so the exit code does not show whether the task
                    // succeeded or returned early because another process held its guard.
                    Log.Verbose(LogModule.MNT, "Closing application");
                    Environment.Exit(0);
                }

                // Only reached with an empty argument list, because the branch above always ends
                // in Environment.Exit.
                Log.Error(LogModule.MNT, "No valid args specified, closing");
                Environment.Exit(-1);
            }
            catch (Exception ex)
            {
                // Exceptions from argument parsing or from any task method end here, after logging
                // has been initialised. After the error report, Main returns instead of exiting
                // explicitly.
                Log.Error(LogModule.MNT, "Unknown runtime error: " + ex.Message);
                CommonFunctions.CreateErrorReport(ex, "SystemSpeedup", true);
            }
        }

        /// <summary>
        /// Catch the crashes
        /// </summary>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is typed as object and need not be an Exception. Such values are
            // wrapped using their string form so that CreateErrorReport always receives an
            // Exception.
            Exception ex = e.ExceptionObject as Exception;
            if (ex == null)
            {
                ex = new Exception(e.ExceptionObject.ToString());
            }

            Log.Error(LogModule.MNT, "Unhandled exception: " + ex.Message);
            CommonFunctions.CreateErrorReport(ex, "SystemSpeedup", true);
        }

        /// <summary>
        /// Concatenates with no separator: for an assembly named Maint, a logon for session 3 uses
        /// "Maintsessionlogon-3". Each task gets its own name, and logon and logoff get one per
        /// session, so only identical runs block each other.
        /// </summary>
        private static string SingleInstanceName(string id)
        {
            return Assembly.GetExecutingAssembly().GetName().Name + id;
        }

        private static bool VerifyAssemblies()
        {
            // The paths are built from the application base directory, so the check covers the
            // copies beside the running executable, including the executable itself.
            var files = new ReadOnlyCollection<string>(new List<string>
            {
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.SystemSpeedup.Maintenance.exe"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.Optimizer.Common.Tools.dll"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.Optimizer.Common.Native.dll"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.SystemSpeedup.Core.Common.Library.dll"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.SystemSpeedup.Core.Host.Interfaces.dll"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.SystemSpeedup.Core.Host.Services.dll"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.SystemSpeedup.Core.Services.Interface.dll"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.SystemSpeedup.Infrastructure.Common.dll"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes.dll"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.SystemSpeedup.Infrastructure.Exception.dll")
            });

            // The using block disposes the verifier on both return paths. The process name and the
            // two names in the array are handed to it unchanged.
            using (var verifyAssemblyLoad = new AssemblyLoadVerifier(AppDomain.CurrentDomain, Process.GetCurrentProcess().ProcessName, new[] { "Dalrotia Operations GmbH & Co. KG", "Dalrotia Operations GmbH" }))
            {
                // One call covers the whole list, so a single failing file fails the check for
                // every file.
                if (!verifyAssemblyLoad.LockAndVerifyAssemblies(files))
                {
                    Log.Error(LogModule.MNT, "File signature verification failed");
                    return false;
                }
                return true;
            }
        }

        private static bool IsSpotlightMode()
        {
            // A missing value reads as the default 0, so Spotlight mode is off unless
            // SpotlightMode holds a nonzero number.
            return RegistryHelper.ReadInteger(Path.Combine(GlobalDefinitions.RegKey, "General"), "SpotlightMode", 0) != 0;
        }

        private static bool DoBootTime()
        {
            // Any nonzero CalculateBootTime counts as enabled.
            return RegistryHelper.ReadInteger(Path.Combine(GlobalDefinitions.RegKey, "BootOptimizer"), "CalculateBootTime", "1") != 0;
        }

        private static bool DoRestartsPopup()
        {
            // The default of -1 makes a missing RestartsLeft count as none left. Only a positive
            // count enables the popup path.
            return RegistryHelper.ReadInteger(Path.Combine(GlobalDefinitions.RegKey, "BootOptimizer"), "RestartsLeft", -1) > 0;
        }

        #region Tasks

        /// <summary>
        /// Refresh current user data
        /// </summary>
        private static void ValidateLicense()
        {
            Log.Verbose(LogModule.GEN, "Validate license");

            // If another process holds the guard, this returns without doing the license work. The
            // using block releases the guard once the work is done.
            using (var instance = new SingleInstance(SingleInstanceName("validatelicense"), false))
            {
                if (!instance.IsFirst)
                {
                    Log.Error(LogModule.GEN, "There is already another instance running");
                    return;
                }

                using (var container = Utils.NewContainer())
                {
                    // Always init ACP since this is just an API call
                    Log.Info(LogModule.GEN, "Initializing ACP", false);
                    // Init runs before ValidateLicense in the same container. SessionLogon and
                    // Heartbeat follow the same order before their own follow-up calls.
                    container.Resolve<IAcpService>().Init("speedupvalidatelicense", 0, false);

                    Log.Info(LogModule.GEN, "Validating license", false);
                    // OnlyUserData is false here, whereas SessionLogon asks for user data only.
                    container.Resolve<ILicenseServiceHost>().ValidateLicense(new ValidateLicenseArgs { OnlyUserData = false });
                }
            }
        }

        /// <summary>
        /// Initialize Speedup workload
        /// </summary>
        private static void SessionLogon(int sessionId)
        {
            Log.Verbose(LogModule.GEN, "Session logon");

            // The session number is part of the name, so logons for different sessions can run
            // side by side while a repeat for the same session is turned away.
            using (var instance = new SingleInstance(SingleInstanceName($"sessionlogon-{sessionId}"), false))
            {
                if (!instance.IsFirst)
                {
                    Log.Error(LogModule.GEN, $"There is already another instance running ({sessionId})");
                    return;
                }

                var isSpotlightMode = IsSpotlightMode();
                // The short path is taken only when Spotlight mode is on and both the boot time
                // and restarts settings are off. For example, SpotlightMode 1 with
                // CalculateBootTime 0 and RestartsLeft 0 goes to SessionLogonNoContainer, while
                // RestartsLeft 2 keeps the full path.
                if (isSpotlightMode && !DoBootTime() && !DoRestartsPopup())
                {
                    // Skip whole session logon
                    SessionLogonNoContainer(sessionId);
                    return;
                }

                using (var container = Utils.NewContainer())
                {
                    // We need this here or most of the functionality will not work
                    if (sessionId < 0)
                    {
                        // This detection comes after the short path, so SessionLogonNoContainer
                        // may still receive -1, which it only writes to the log.
                        sessionId = GlobalFunctions.DetectCurrentUserSessionId();
                    }

                    Log.Info(LogModule.GEN, $"Session {sessionId} logged on", false);

                    Log.Info(LogModule.GEN, "Creating session file for current user", false);
                    // The session file is created before any service host is resolved, in both
                    // Spotlight and normal mode.
                    Utils.CreateSessionFileForUserIfNotExists(sessionId);

                    // In Spotlight mode this block is skipped, so the OnWatch, ACP and license
                    // steps do not run. The three steps after the block still run in both modes.
                    if (!isSpotlightMode)
                    {
                        Log.Info(LogModule.GEN, "Notifying OnWatch about logon", false);
                        OnWatchTask.LogonTrigger(container);

                        Log.Info(LogModule.GEN, "Initializing ACP", false);
                        container.Resolve<IAcpService>().Init("speedupsessionlogon", 0, false);

                        Log.Info(LogModule.GEN, "Getting user data", false);
                        container.Resolve<ILicenseServiceHost>().ValidateLicense(new ValidateLicenseArgs { OnlyUserData = true });
                    }

                    Log.Info(LogModule.GEN, "Initializing BootApply", false);
                    // BootApply, PowerMode and BootTime run in this order with the resolved
                    // session number. A nonzero CalculateBootTime is one of the settings that
                    // routes Spotlight mode here rather than to the short path.
                    container.Resolve<IBootApplyServiceHost>().Initialize(new BootApplyInitializeArgs { SessionId = sessionId });

                    Log.Info(LogModule.GEN, "Initializing PowerMode", false);
                    container.Resolve<IPowerModeServiceHost>().Initialize();

                    Log.Info(LogModule.GEN, "Running BootTime", false);
                    container.Resolve<IBootTimeServiceHost>().Run(new BootTimeRunArgs { SessionId = sessionId });
                }
            }
        }

        /// <summary>
        /// Speedup Spotlight, most of the work gets skipped
        /// </summary>
        private static void SessionLogonNoContainer(int sessionId)
        {
            Log.Info(LogModule.GEN, $"Session {sessionId} logged on (NoContainer)", false);

            Log.Info(LogModule.GEN, "Initializing PowerMode (NoContainer)", false);
            // Resets the power mode through Utils directly, without the container and the
            // PowerMode service host used on the full path.
            Utils.ResetPowerMode();
        }

        /// <summary>
        /// Perform logoff actions for Speedup
        /// </summary>
        private static void SessionLogoff(int sessionId)
        {
            Log.Verbose(LogModule.GEN, "Session logoff");

            // This only takes and releases a per-session guard, logging when it is already held.
            // No further logoff step follows.
            using (var instance = new SingleInstance(SingleInstanceName($"sesionlogoff-{sessionId}"), false))
            {
                if (!instance.IsFirst)
                {
                    Log.Error(LogModule.GEN, $"There is already another instance running ({sessionId})");
                    return;
                }
            }
        }

        private static void MinutelyTaskTrigger()
        {
            // Checked before the guard is taken, so in Spotlight mode the task returns without
            // touching its single-instance name.
            if (IsSpotlightMode())
            {
                Log.Warning(LogModule.GEN, "Minutely task trigger is not supported");
                return;
            }

            Log.Verbose(LogModule.GEN, "Minutely task trigger");

            using (var instance = new SingleInstance(SingleInstanceName("minutelytasktrigger"), true))
            {
                if (!instance.IsFirst)
                {
                    Log.Error(LogModule.GEN, "There is already another instance running");
                    return;
                }

                Log.Info(LogModule.GEN, "Creating session file for active user", false);
                // Uses the active session from Utils.DetectActiveUserSessionId, not
                // GlobalFunctions.DetectCurrentUserSessionId as SessionLogon does.
                Utils.CreateSessionFileForUserIfNotExists(Utils.DetectActiveUserSessionId());

                using (var container = Utils.NewContainer())
                {
                    // The three tasks run one after another on the same container. An exception in
                    // one skips the rest and reaches Main's catch.
                    DisableSilentModeTask.MinutelyTrigger(container);
                    BootWatchTask.MinutelyTrigger(container);
                    UpdateSecondsSinceLastScanTask.MinutelyTrigger(container);
                }
            }
        }

        /// <summary>
        /// Execute hourly task on OnWatch
        /// </summary>
        private static void HourlyTaskTrigger()
        {
            if (IsSpotlightMode())
            {
                Log.Warning(LogModule.GEN, "Hourly task trigger is not supported");
                return;
            }

            Log.Verbose(LogModule.GEN, "Hourly task trigger");

            using (var instance = new SingleInstance(SingleInstanceName("hourlytasktrigger"), true))
            {
                if (!instance.IsFirst)
                {
                    Log.Error(LogModule.GEN, "There is already another instance running");
                    return;
                }

                Log.Info(LogModule.GEN, "Creating session file for active user", false);
                // Same order as the minutely trigger: the session file first, then a container for
                // the single OnWatch hourly call.
                Utils.CreateSessionFileForUserIfNotExists(Utils.DetectActiveUserSessionId());

                using (var container = Utils.NewContainer())
                {
                    OnWatchTask.HourlyTrigger(container);
                }
            }
        }

        /// <summary>
        /// Send Mixpanel heartbeat
        /// </summary>
        private static void Heartbeat()
        {
            Log.Verbose(LogModule.GEN, "Heartbeat");

            var args = Environment.GetCommandLineArgs();
            // GetCommandLineArgs puts the program path at index 0, so "app.exe -heartbeat delayed"
            // has length 3 and args[2] is "delayed". Any extra argument turns the delay off.
            bool argDelayed = args.Length == 3 && args[2].Equals("delayed", StringComparison.InvariantCultureIgnoreCase);

            // Delayed and immediate heartbeats use different guard names, so one of each can run
            // at the same time.
            using (var instance = new SingleInstance(SingleInstanceName("heartbeat" + (argDelayed ? "delayed" : String.Empty)), true))
            {
                if (!instance.IsFirst)
                {
                    Log.Error(LogModule.GEN, "There is already another instance running");
                    return;
                }

                if (argDelayed)
                {
                    // Give the internet connection some time to come up
                    Log.Verbose(LogModule.GEN, "Delaying Mixpanel heartbeat sending...");
                    // A fixed 30-second wait before the first connectivity check.
                    Thread.Sleep(30 * 1000);

                    // Max delay timeout 5 minutes
                    int tmaxsec = 5 * 60;
                    // tmaxsec starts at 300 and drops by 10 after each 10-second sleep. After the
                    // 30th failed check it reaches 0 and the loop stops, so the worst case waits
                    // about 30 + 300 seconds. The send below runs whether or not a connection was
                    // found.
                    while (!Utils.IsInternetConnected())
                    {
                        // Check for internet every 10 secs
                        Thread.Sleep(10 * 1000);
                        if ((tmaxsec -= 10) <= 0)
                        {
                            Log.Warning(LogModule.GEN, "Mixpanel heartbeat sending delay timeout");
                            break;
                        }
                    }
                }

                using (var container = Utils.NewContainer())
                {
                    Log.Info(LogModule.GEN, "Sending Mixpanel Heartbeat", false);
                    container.Resolve<IMixpanelServiceHost>().Heartbeat();

                    // Also send ACP stats now
                    container.Resolve<IAcpService>().Init("speedup", 0, false);
                    // The AARRR heartbeat follows the ACP Init above, in the same container.
                    container.Resolve<IAarrrEventServiceHost>().Heartbeat();
                }

                // Runs after the container is disposed but while the guard is still held.
                Utils.SendDailyRealTimeOptimizerBoostValueMixpanelEvent();
            }
        }

        /// <summary>
        /// Restores the boot optimizer snapshots
        /// </summary>
        private static void RestoreBootOptimizer()
        {
            Log.Verbose(LogModule.GEN, "Restore boot optimizer");

            using (var instance = new SingleInstance(SingleInstanceName("restorebootoptimizer"), true))
            {
                if (!instance.IsFirst)
                {
                    Log.Error(LogModule.GEN, "There is already another instance running");
                    return;
                }

                using (var container = Utils.NewContainer())
                {
                    Log.Info(LogModule.GEN, "Restoring all snapshots (only startup snapshots)", false);
                    // UninstallMode is set to true for this restore.
                    container.Resolve<IRestoreServiceHost>().Restore(new RestoreSnapshotArgs { UninstallMode = true });
                }
            }
        }

        private static void InitBootOptimizer(bool forceProtection)
        {
            Log.Verbose(LogModule.GEN, "Init boot optimizer");

            using (var instance = new SingleInstance(SingleInstanceName("initbootoptimizer"), true))
            {
                if (!instance.IsFirst)
                {
                    Log.Error(LogModule.GEN, "There is already another instance running");
                    return;
                }

                Log.Info(LogModule.GEN, "Creating session file for active user", false);
                Utils.CreateSessionFileForUserIfNotExists(Utils.DetectActiveUserSessionId());

                using (var container = Utils.NewContainer())
                {
                    Log.Info(LogModule.GEN, $"Performing boot optimizer scan, forcing protection: {forceProtection}", false);
                    var bootScan = container.Resolve<IBootScanServiceHost>();
                    // The session is detected here rather than taken from the command line.
                    // FromBootWatch and ForceProtection both carry forceProtection, so
                    // -applybootoptimizer sets both to true and -initbootoptimizer sets both to
                    // false.
                    bootScan.Analyze(new BootScanAnalyzeArgs { SessionId = GlobalFunctions.DetectCurrentUserSessionId(), FromBootWatch = forceProtection, ForceProtection = forceProtection });

                    // Polls once a second, with no limit on the number of polls, until the scan
                    // status is Success. The container stays undisposed until then because its
                    // using block ends after the loop.
                    do
                        Thread.Sleep(1000);
                    while (bootScan.GetStatus().Response != EResponse.Success);
                }
            }
        }

        /// <summary>
        /// Writes the session file
        /// </summary>
        private static void WriteSessionFile()
        {
            Log.Verbose(LogModule.GEN, "Write session file");

            using (var instance = new SingleInstance(SingleInstanceName("writesessionfile"), false))
            {
                if (!instance.IsFirst)
                {
                    Log.Error(LogModule.GEN, "There is already another instance running");
                    return;
                }

                // Runs under the guard only, without a container.
                GlobalFunctions.WriteSessionFile(true);
            }
        }

        /// <summary>
        /// Creates a Windows restore point
        /// </summary>
        private static void CreateRestorePoint()
        {
            Log.Verbose(LogModule.GEN, "Creating restore point");

            using (var instance = new SingleInstance(SingleInstanceName("createrestorepoint"), true))
            {
                if (!instance.IsFirst)
                {
                    Log.Error(LogModule.GEN, "There is already another instance running");
                    return;
                }

                try
                {
                    string version = Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
                    GlobalFunctions.CreateRestorePoint("Dalrotia System Speedup " + version);
                }
                catch (Exception ex)
                {
                    // The failure is logged and swallowed, so Main still exits with 0.
                    Log.Error(LogModule.GEN, "Can't create a restore point, error = " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Write AME satus into the registry
        /// </summary>
        private static void UpdateAmeStatus(string status)
        {
            Log.Verbose(LogModule.GEN, "Updating AME status");

            // All three status words share one guard name, so an install and an uninstall cannot
            // run at the same time.
            using (var instance = new SingleInstance(SingleInstanceName("updateamestatus"), true))
            {
                if (!instance.IsFirst)
                {
                    Log.Error(LogModule.GEN, "There is already another instance running");
                    return;
                }

                // The same General subkey holds the SpotlightMode value read by IsSpotlightMode.
                var key = Path.Combine(GlobalDefinitions.RegKey, "General");

                // string.Equals compares ordinally and case-sensitively. For an update, Installed
                // is written only when absent, so an update after an install keeps the install
                // time.
                if (status.Equals("update") && !RegistryHelper.ValueExists(key, "Installed"))
                {
                    // Keep the existing values for the update scenario
                    RegistryHelper.WriteString(key, "Installed", DateTime.Now.ToString("yyyy-MM-ddTHH:mm"));
                }

                if (status.Equals("install"))
                {
                    // An install always overwrites Installed, as local time to the minute, and
                    // then saves the current power plan.
                    RegistryHelper.WriteString(key, "Installed", DateTime.Now.ToString("yyyy-MM-ddTHH:mm"));
                    PowerModesHelper.SaveCurrentPowerPlan();
                }

                if (status.Equals("uninstall"))
                {
                    // An uninstall records Uninstalled and leaves the existing Installed value in
                    // place.
                    RegistryHelper.WriteString(key, "Uninstalled", DateTime.Now.ToString("yyyy-MM-ddTHH:mm"));
                }

                // Sent after the registry writes for every status, including a word that matched
                // no branch.
                Utils.SendAmeStatus();
            }
        }

        /// <summary>
        /// To be used by custom actions only
        /// </summary>
        private static void SendMixpanelEvent()
        {
            Log.Verbose(LogModule.GEN, "Send Mixpanel Event");

            var args = Environment.GetCommandLineArgs();
            // Exactly five entries are needed: the program path, the switch and three values,
            // which are passed in order, as in "app.exe -sendmixpanelevent a b c". No guard is
            // taken, so several of these calls may run at once.
            if (args.Length != 5)
            {
                Log.Error(LogModule.GEN, "Invalid parameters");
                return;
            }

            Utils.SendMixpanelEvent(args[2], args[3], args[4]);
        }

        private static void RemovePowerSchemes()
        {
            Log.Verbose(LogModule.GEN, "Removing power schemes");

            using (var instance = new SingleInstance(SingleInstanceName("removepowerschemes"), true))
            {
                if (!instance.IsFirst)
                {
                    Log.Error(LogModule.GEN, "There is already another instance running");
                    return;
                }

                Log.Verbose(LogModule.GEN, "Reverting all power mode changes");
                // The single call runs under the guard, without a container.
                PowerModesHelper.RevertAndRemoveAll();
            }
        }

        /// <summary>
        /// To be used by custom actions only - will start Optimizer Host if not already started
        /// </summary>
        private static void StartOptimizerHost()
        {
            Log.Verbose(LogModule.GEN, "Starting optimizer host");

            using (var instance = new SingleInstance(SingleInstanceName("startoptimizerhost"), true))
            {
                if (!instance.IsFirst)
                {
                    Log.Error(LogModule.GEN, "There is already another instance running");
                    return;
                }

                try
				{
                    var backend = new ServicesBackend();

                    // If by any means the service has not been automatically started, set it to automatic and start it
                    backend.SetServiceStartMode("DalrotiaOptimizerHost", ServiceStartMode.Automatic);
                    backend.StartService("DalrotiaOptimizerHost");
				}
				catch (Exception ex)
				{
                    Log.Error(LogModule.GEN, "Unable to start Optimizer Host: " + ex.Message);
                }
            }
        }

        private static void UpdateSpotlight()
        {
            Log.Verbose(LogModule.GEN, "Updating Spotlight");

            using (var instance = new SingleInstance(SingleInstanceName("updatespotlight"), true))
            {
                if (!instance.IsFirst)
                {
                    Log.Error(LogModule.GEN, "There is already another instance running");
                    return;
                }

                try
                {
                    // Any exception from the task is logged below and swallowed, so the process
                    // still exits with 0.
                    UpdateSpotlightTask.Execute();
                }
                catch (Exception ex)
                {
                    Log.Error(LogModule.GEN, "Unable to update Spotlight: " + ex.Message);
                }
            }
        }
        #endregion
    }
}
