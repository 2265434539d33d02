/*
 * Runs as a short-lived WPF process that shows one popup, chosen by the first command-line
 * argument. The constructor starts logging and checks file signatures. OnStartup then parses the
 * argument, which may instead record a "do not show again" flag or cancel a boot setting and exit.
 * It checks registry and full-screen conditions, relaunches into the user session when running
 * under the system account, and negotiates with other popup processes through named SingleInstance
 * markers. Only then does it build a Unity container and hand the dialog type to PopupDispatcher.
 * Each early stop exits with its own code, and _isSessionEnding lets the wait loops give up.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Common.Tools.FileAuthentication;
using Dalrotia.SystemSpeedup.Core.Common.Library.FileAuthentication;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Infrastructure.Exception;
using Dalrotia.SystemSpeedup.UI.Common;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.Popup
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        #region private members

        /// <summary>
        /// Created only near the end of OnStartup, after every check has passed, so it stays null
        /// in any earlier failure; the unhandled-exception handler tests for that.
        /// </summary>
        private UnityContainer _container;
        /// <summary>
        /// Session-wide marker named after the assembly. ReinitSingleInstance disposes and
        /// recreates it on every re-check, so IsFirst reflects whether another process holds it at
        /// that moment.
        /// </summary>
        private SingleInstance _singleInstance;
        /// <summary>
        /// Marker named after the assembly plus the popup type, held until OnExit so that a later
        /// launch's IsShownPopupThisPopup sees this type as already shown.
        /// </summary>
        private SingleInstance _popupInstance;
        private PopupDispatcher _popupDispatcher;
        /// <summary>
        /// Only the low 16 bits of the parsed argument; this is what the registry checks,
        /// forced-popup rules and PopupDispatcher receive.
        /// </summary>
        private PopupDialogType _popupDialog;
        /// <summary>
        /// Bits 16-27 of the parsed argument, split off in ParseCommandLine; CanShowPopup compares
        /// it with 0x10000 to decide whether to wait out a full-screen application.
        /// </summary>
        private PopupDialogType _popupDialogSpecialization;
        private FeatureUsedFeature _featureUsed;
        /// <summary>
        /// Set by App_OnSessionEnding and read by WaitFor after each sleep, so that a logoff stops
        /// the retry loops.
        /// </summary>
        private bool _isSessionEnding;

        #endregion

        #region constructor

        public App()
        {
            // Attached before logging and verification, so that exceptions on the dispatcher from
            // then on are logged and marked handled instead of ending the process.
            DispatcherUnhandledException += App_DispatcherUnhandledException;

            var commandLineArgs = Environment.GetCommandLineArgs();
            // For example, "Popup.exe IssuesWindow 1" adds "Popup type: IssuesWindow" to the log;
            // with no argument nothing is added.
            var separatedLog = commandLineArgs.Length > 1 ? "Popup type: " + commandLineArgs[1] : string.Empty;
            Log.Init("Speedup", "SystemSpeedup", separatedLog);

            // Verify if main UI assemblies signatures are correct
            if (!VerifyAssemblies())
            {
                // Ends the process at once, with its own exit code, before OnStartup or any window
                // runs.
                Environment.Exit(-42);
            }
        }
        #endregion

        /// <summary>
        /// Leaves Cancel false so this process never blocks logoff, and sets the flag that WaitFor
        /// polls.
        /// </summary>
        private void App_OnSessionEnding(object sender, SessionEndingCancelEventArgs sessionEndingCancelEventArgs)
        {
            Log.Verbose(LogModule.Ui, "Received session ending event");
            if (sessionEndingCancelEventArgs != null)
            {
                sessionEndingCancelEventArgs.Cancel = false;
            }
            _isSessionEnding = true;
        }

        /// <summary>
        /// Forwards the exception to IExceptionService only once the container exists and has that
        /// service registered; before then it is only logged.
        /// </summary>
        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            Log.Fatal(LogModule.Activating, "App_DispatcherUnhandledException: " + e.Exception.Message + "\n" +
                                            e.Exception.StackTrace);
            if (_container != null
                && _container.IsRegistered<IExceptionService>()
                && (e.Exception != null))
            {
                _container.Resolve<IExceptionService>().HandleException(e.Exception, false);
            }
            // Marking it handled keeps the popup process alive after the error.
            e.Handled = true;
        }

        /// <summary>
        /// Returns true only when the popup should be shown. On false, exitCode is 5 for a missing
        /// argument, 4 for an unrecognized one, and 0 when the argument was handled here or the
        /// popup was skipped.
        /// </summary>
        private bool ParseCommandLine(out int exitCode)
        {
            exitCode = 0;
            var commandLineArgs = Environment.GetCommandLineArgs();
            Log.Verbose(LogModule.Ui, "Command line: " + Environment.CommandLine);
            if (commandLineArgs.Length < 2)
            {
                Log.Error(LogModule.Ui, "Invalid command line parameters");
                exitCode = 5;
                return false;
            }
            // The argument is tried as a PopupDialogType first, then as a FeatureUsedFeature. A
            // failed TryParse leaves _popupDialog at its default value, and numeric strings parse
            // even if the enum does not name them. The host names its popups after their windows:
            // those are read as the types the dialog managers show.
            string popupName = commandLineArgs[1];
            // For example, both "RestartsWindowCountdown" and "RestartsWindowPrepare" become the
            // name of PopupDialogType.Restarts before parsing.
            switch (popupName)
            {
                case "BootTimeWindow":
                    popupName = PopupDialogType.SystemBootTime.ToString();
                    break;
                case "StartupGuardWindow":
                    popupName = PopupDialogType.StartupGuard.ToString();
                    break;
                case "IssuesWindow":
                    popupName = PopupDialogType.SystemIssues.ToString();
                    break;
                case "RestartsWindowCountdown":
                case "RestartsWindowPrepare":
                    popupName = PopupDialogType.Restarts.ToString();
                    break;
            }
            // The fallback parse uses the raw argument, not the mapped name, and neither overload
            // ignores case.
            if (!Enum.TryParse(popupName, out _popupDialog)
                && !Enum.TryParse(commandLineArgs[1], out _featureUsed))
            {
                Log.Error(LogModule.Ui, "Unsupported command line parameters");
                exitCode = 4;
                return false;
            }
            // Popup specializations, application specific
            _popupDialogSpecialization = _popupDialog & (PopupDialogType)0x0FFF0000;
            _popupDialog &= (PopupDialogType)0xFFFF;
            // A second argument of "donotshowagain", in any case, stores the opt-out for the
            // stripped dialog type and then exits with code 0 without showing anything.
            if ((commandLineArgs.Length >= 3) && commandLineArgs[2].Equals("donotshowagain",
                StringComparison.InvariantCultureIgnoreCase))
            {
                Log.Info(LogModule.Ui, "Do not show again by " + _popupDialog.ToString());
                OnDoNotShowAgain();
                return false;
            }
            // Likewise, "cancelultrabootoptimization" runs CancelUltraBootOptimization and exits
            // with code 0.
            if ((commandLineArgs.Length >= 3) && commandLineArgs[2].Equals("cancelultrabootoptimization",
                StringComparison.InvariantCultureIgnoreCase))
            {
                Log.Info(LogModule.Ui, "Cancel UBO by " + _popupDialog.ToString());
                CancelUltraBootOptimization();
                return false;
            }
            // CanShowPopup can block this thread for about a minute while a full-screen
            // application runs.
            if(!CanShowPopup())
            {
                Log.Info(LogModule.Ui, "Skipping popup");
                return false;
            }
            return true;
        }

        protected override void OnStartup(System.Windows.StartupEventArgs e)
        {
            try
            {
                Log.Info(LogModule.Launching, "OnStartup...");
                // ParseCommandLine runs after the base startup, so an argument that only writes a
                // flag still ends the process before any container or window exists.
                base.OnStartup(e);

                int parseCmdLine;
                if (!ParseCommandLine(out parseCmdLine))
                {
                    // Exit code 0 here means the argument was handled or skipped, not that an
                    // error occurred.
                    Environment.Exit(parseCmdLine);
                    return;
                }

                if (Current != null)
                {
                    Log.Verbose(LogModule.Ui, "Subscribing to SessionEnding event");
                    Current.SessionEnding += App_OnSessionEnding;
                }

                // Must run before WaitForAnyRunningPopupClosed, which reads
                // _singleInstance.IsFirst.
                ReinitSingleInstance(false);

                if (Utilities.IsHardwareAccelerationDisabled())
                {
                    Log.Info(LogModule.Ui, "Forcing software rendering for UI");
                    System.Windows.Media.RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
                }

                // The culture is set before any window is created, so the popup loads in the
                // selected language.
                TaskFactory.CultureCode = Language.GetSelectedLanguage().CultureCode;
                GlobalFunctions.SetCulture(TaskFactory.CultureCode);

                // Under the system account this copy exits with code 3 whether or not the relaunch
                // succeeded; the relaunched copy in the user session does the work.
                if (Impersonate.IsSystemContext())
                {
                    Log.Info(LogModule.Ui, "Started under local system account, restarting in active user session");
                    if (!Impersonate.ImpersonateSelfToCurrentUser())
                    {
                        Log.Error(LogModule.Ui, "Unable to restart in active user session");
                    }
                    Environment.Exit(3);
                }

                // Exit code 6 covers a timeout waiting for another popup, and a session that ends
                // while waiting.
                if (!WaitForAnyRunningPopupClosed())
                {
                    Log.Warning(LogModule.Ui, "Popup cannot be show because of other popups / ending user session");
                    Environment.Exit(6);
                }

                // Checked again after all waits: if a replaced or waited-on instance still holds
                // the marker, for example after a 60-second reinit timeout, this copy exits with
                // code 2.
                if (!_singleInstance.IsFirst)
                {
                    Log.Info(LogModule.Launching, "There is already another instance running");
                    Environment.Exit(2);
                }

                Log.Info(LogModule.Container, "OnStartup init container");
                _container = new UnityContainer();

                // The UI thread's dispatcher is registered as a singleton so that services
                // resolved later from the container can obtain it.
                _container.RegisterInstance(Dispatcher.CurrentDispatcher, new ContainerControlledLifetimeManager());
                _container.RegisterType<Microsoft.Practices.Prism.Modularity.IModule, Infrastructure.Exception.Module>(
                    typeof(Infrastructure.Exception.Module).FullName,
                    new ContainerControlledLifetimeManager());
                var module = _container.Resolve<Microsoft.Practices.Prism.Modularity.IModule>(
                    typeof(Infrastructure.Exception.Module).FullName) as Infrastructure.Exception.Module;
                // The exception module is resolved and initialized before PopupDispatcher, so
                // exception handling is set up before any popup view is created.
                module.Initialize(false);

                Log.Info(LogModule.Launching, "Init of popup instance");
                // Taken only after all waiting, so it marks this type as shown only while this
                // process actually shows it.
                _popupInstance = new SingleInstance(typeof(App).Assembly.GetName().Name + _popupDialog.ToString(), false);

                Log.Info(LogModule.Launching, "InitDialog");
                _popupDispatcher = new PopupDispatcher(_container);

                Log.Info(LogModule.Launching, "ShowDialog");
                // Receives the dialog type with the specialization bits already removed.
                _popupDispatcher.ShowDialog(_popupDialog, true);
            }
            catch (System.Exception ex)
            {
                // Any startup failure is logged and the application is shut down, instead of
                // leaving a process that has no window.
                Log.Error(LogModule.Ui, "OnStartup exception: " + ex.Message);
                Shutdown();
            }
        }

        protected override void OnExit(System.Windows.ExitEventArgs e)
        {
            Log.Info(LogModule.Ui, "OnExit");
            try
            {
                _popupDispatcher = null;
                // One catch covers all three disposals, so a throw in one skips those after it;
                // base.OnExit still runs.
                _container.Dispose();
                _popupInstance.Dispose();
                _singleInstance.Dispose();
            }
            catch (System.Exception ex)
            {
                Log.Error(LogModule.Ui, "OnExit exception: " + ex.Message);
            }
            base.OnExit(e);
        }

        /// <summary>
        /// Maps a popup type to its registry subkey under GlobalDefinitions.RegKey, its value name,
        /// and the default used when the value is absent. A stored 0 disables the popup, so
        /// FreePerformanceUnderMonitoring is off unless set, while the others are on unless
        /// cleared. Unlisted types return null and have no opt-out.
        /// </summary>
        private Tuple<string, string, string> GetPopupSettingLocation()
        {
            switch (_popupDialog)
            {
                case PopupDialogType.FreePerformanceUnderMonitoring:
                    return Tuple.Create("BootOptimizer", "ShowBootTime", "0");
                case PopupDialogType.DriversProtectUnderMonitoring:
                    return Tuple.Create("BootOptimizer", "StartupGuardNotifications", "1");
                case PopupDialogType.SystemScanComplete:
                    return Tuple.Create("SystemCare", "ShowCleanupResults", "1");
                case PopupDialogType.SystemIssues:
                    // The cleanup result ("IssuesWindow 1 ...") and its "do not show again"; the scan's
                    // reminder ("IssuesWindow 0 ...") has no opt-out.
                    return Environment.GetCommandLineArgs().ElementAtOrDefault(2) == "0"
                        ? null : Tuple.Create("SystemCare", "ShowCleanupResults", "1");
            }
            return null;
        }

        /// <summary>
        /// Writes 0 to the value from GetPopupSettingLocation, which CanShowPopup reads as disabled
        /// on later launches. For example, "SystemScanComplete donotshowagain" sets
        /// SystemCare\ShowCleanupResults to 0. Types with no location write nothing, but the
        /// process still exits without a popup.
        /// </summary>
        private void OnDoNotShowAgain()
        {
            try
            {
                var popupSettingLocation = GetPopupSettingLocation();
                if (popupSettingLocation != null
                    && !string.IsNullOrWhiteSpace(popupSettingLocation.Item1)
                    && !string.IsNullOrWhiteSpace(popupSettingLocation.Item2))
                {
                    // Path.Combine is used here only to join registry key segments with a
                    // backslash.
                    var settingsPath = System.IO.Path.Combine(GlobalDefinitions.RegKey, popupSettingLocation.Item1);
                    RegistryHelper.WriteInteger(settingsPath, popupSettingLocation.Item2, 0);
                }
            }
            catch (System.Exception ex)
            {
                Log.Error(LogModule.Ui, "Cannot write do not show again flag: " + ex.Message);
            }
        }

        /// <summary>
        /// The checks run in order: messaging, the global SilentMode value, the per-type opt-out,
        /// then the full-screen wait. Any exception is logged and the popup is shown.
        /// </summary>
        private bool CanShowPopup()
        {
            try
            {
                // AutomaticLevelRecommendation and FreePerformanceUnderMonitoring still appear
                // while this messaging is enabled; every other type is suppressed.
                if (Spotlight.IsMessagingEnabled()
                    && _popupDialog != PopupDialogType.AutomaticLevelRecommendation
                    && _popupDialog != PopupDialogType.FreePerformanceUnderMonitoring)
                {
                    Log.Info(LogModule.Ui, "Spotlight messaging is active - operating in silent mode");
                    return false;
                }
                var settingsPath = System.IO.Path.Combine(GlobalDefinitions.RegKey, "UserInterface");
                // SilentMode equal to 1 suppresses every type except the three listed here.
                if (RegistryHelper.ReadInteger(settingsPath, "SilentMode", 0) == 1
                    && _popupDialog != PopupDialogType.FreePerformanceUnderMonitoring
                    && _popupDialog != PopupDialogType.AutomaticLevelRecommendation
                    && _popupDialog != PopupDialogType.DriversProtectRestartRequired)
                {
                    Log.Info(LogModule.Ui, "Silent mode is enabled");
                    return false;
                }

                var popupSettingLocation = GetPopupSettingLocation();
                // Item3 supplies the default for an absent value, so
                // FreePerformanceUnderMonitoring counts as disabled until something stores a
                // nonzero value.
                if (popupSettingLocation != null
                    && !string.IsNullOrWhiteSpace(popupSettingLocation.Item1)
                    && !string.IsNullOrWhiteSpace(popupSettingLocation.Item2)
                    && (RegistryHelper.ReadInteger(System.IO.Path.Combine(GlobalDefinitions.RegKey, popupSettingLocation.Item1),
                    popupSettingLocation.Item2, popupSettingLocation.Item3) == 0))
                {
                    Log.Info(LogModule.Ui, "Popup is disabled");
                    return false;
                }

                // Avoid showing the popup during a full screen application
                int retries = 0;
                // Checks once a second. retries reaches 61 after about 61 sleeps, and then only
                // AutomaticLevelRecommendation is still shown; every other type is dropped. A
                // specialization of exactly 0x10000 skips this wait entirely.
                while (Utils.IsFullScreenAppRunning() && ((int)_popupDialogSpecialization != 0x10000))
                {
                    // The logged count runs from 60 down to 0 before the last sleep.
                    Log.Info(LogModule.Ui, string.Format("Full screen application is running, retries left: {0}", 60 -retries));
                    Thread.Sleep(1000);
                    if (++retries > 60)
                    {
                        return _popupDialog == PopupDialogType.AutomaticLevelRecommendation;
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.Error(LogModule.Ui, "Cannot evaluate show flag: " + ex.Message);
            }
            return true;
        }

        /// <summary>
        /// Targets processes with this popup's executable name in the same session, other than this
        /// process. Each one gets its main window closed, then a 100 ms pause, then a kill if it is
        /// still running. An exception stops the rest of the loop.
        /// </summary>
        private void CloseAnyRunningPopups()
        {
            try
            {
                var popupProcesses = System.Diagnostics.Process.GetProcessesByName(System.IO.Path.GetFileNameWithoutExtension("Dalrotia.SystemSpeedup.UI.Popup.exe"));
                if (popupProcesses.Any())
                {
                    // The session filter leaves other users' popups untouched.
                    var currentSessionId = System.Diagnostics.Process.GetCurrentProcess().SessionId;
                    var currentProcessId = System.Diagnostics.Process.GetCurrentProcess().Id;
                    foreach (var popupProcess in popupProcesses)
                    {
                        if ((popupProcess.SessionId == currentSessionId) && (popupProcess.Id != currentProcessId))
                        {
                            if (!popupProcess.HasExited)
                            {
                                Log.Verbose(LogModule.Ui, "Closing running popup " + popupProcess.ProcessName + " gracefully");
                                popupProcess.CloseMainWindow();
                                Thread.Sleep(100);
                            }
                            if (!popupProcess.HasExited)
                            {
                                Log.Verbose(LogModule.Ui, "Closing running popup " + popupProcess.ProcessName + " by force");
                                popupProcess.Kill();
                                Thread.Sleep(100);
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.Error(LogModule.Ui, "Cannot close any running popup: " + ex.Message);
            }
        }

        /// <summary>
        /// The old marker is disposed first so that this process's own hold no longer counts, and
        /// IsFirst on the new one then reflects only other processes. Every call in this file
        /// passes false for global.
        /// </summary>
        private void ReinitSingleInstance(bool global)
        {
            Log.Verbose(LogModule.Launching, string.Format("Reinit of single instance ({0})", global));
            try
            {
                if (_singleInstance != null)
                {
                    _singleInstance.Dispose();
                }
                _singleInstance = new SingleInstance(typeof(App).Assembly.GetName().Name, global);
            }
            catch (System.Exception ex)
            {
                Log.Error(LogModule.Ui, "Cannot init single instance: " + ex.Message);
            }
        }

        /// <summary>
        /// Keeps recreating the marker until it is first or waitTimeout passes. The result of
        /// WaitFor is discarded, so the IsFirst check in OnStartup makes the final decision.
        /// </summary>
        private void ReinitSingleInstance(bool global, int waitTimeout)
        {
            WaitFor(() =>
            {
                ReinitSingleInstance(global);
                var isFirst = _singleInstance.IsFirst;
                Log.Verbose(LogModule.Launching, string.Format("Single instance is first: {0}", isFirst));
                return !isFirst;
            }, waitTimeout);
        }

        /// <summary>
        /// Probes the per-type marker with a temporary instance that is disposed at once. A result
        /// of true means another process holds it. An error also returns true, which sends the
        /// caller down the replace path.
        /// </summary>
        private bool IsShownPopupThisPopup()
        {
            try
            {
                using (var popupInstance = new SingleInstance(typeof(App).Assembly.GetName().Name + _popupDialog.ToString(), false))
                {
                    return !popupInstance.IsFirst;
                }
            }
            catch (System.Exception ex)
            {
                Log.Error(LogModule.Ui, "Cannot check if popup is already shown: " + ex.Message);
                return true;
            }
        }

        /// <summary>
        /// Calls checkAction before the first sleep, so a condition that is already false returns
        /// true at once. Otherwise it sleeps 1000-2999 ms per round until checkAction turns false
        /// (true), the timeout is used up, or the session is ending (false). The default of 300000
        /// ms is five minutes.
        /// </summary>
        private bool WaitFor(Func<bool> checkAction, int timeout = 300000)
        {
            // Wait till other instances are closed
            var random = new Random();
            var remainingWaitTime = timeout;
            while (checkAction())
            {
                // The random delay spreads out the retries of popups that are waiting at the same
                // time.
                int randomWait = random.Next(1000, 3000);
                Log.Info(LogModule.Launching, string.Format("Waiting for an already app instance to be closed ({0})", randomWait));
                Thread.Sleep(randomWait);
                remainingWaitTime -= randomWait;
                if (remainingWaitTime <= 0)
                {
                    Log.Error(LogModule.Launching, "Timeout waiting for an already running app instance reached");
                    return false;
                }
                if (_isSessionEnding)
                {
                    Log.Warning(LogModule.Launching, "Current user session is ending, abort waiting");
                    return false;
                }
            }
            return true;
        }

        private bool WaitForAnyRunningPopupClosed()
        {
            // Do not show if a Dalrotia popup is already visible
            if (Utils.IsDalrotiaPopupRunning() && !WaitFor(Utils.IsDalrotiaPopupRunning))
            {
                Log.Error(LogModule.Launching, "Dalrotia Popup still shown, not showing popup");
                return false;
            }

            // If nothing else holds the session marker, the popup can be shown right away.
            if (_singleInstance.IsFirst)
            {
                return true;
            }

            // Forced popups will close other running instances
            if (_popupDialog == PopupDialogType.AutomaticLevelRecommendation
                || _popupDialog == PopupDialogType.DriversProtectRestartRequired)
            {
                Log.Info(LogModule.Launching, "Closing an already running popup instance");
                CloseAnyRunningPopups();
                ReinitSingleInstance(false, 60000);
                return true;
            }

            // For automatic popups, replace a popup of the same type that is already shown.
            if (IsShownPopupThisPopup())
            {
                Log.Info(LogModule.Launching, "Replacing an already running popup instance");
                CloseAnyRunningPopups();
                ReinitSingleInstance(false, 60000);
                return true;
            }

            // Wait for any running instance to close
            return WaitFor(() =>
            {
                ReinitSingleInstance(false);
                return !_singleInstance.IsFirst;
            });
        }

        /// <summary>
        /// Stores -1 in RestartsLeft and then deletes the value. A failure is only logged, and the
        /// caller still exits with code 0.
        /// </summary>
        private void CancelUltraBootOptimization()
        {
            try
            {
                var regKey = System.IO.Path.Combine(GlobalDefinitions.RegKey, "BootOptimizer");
                RegistryHelper.WriteInteger(regKey, "RestartsLeft", -1);
                RegistryHelper.DeleteValue(regKey, "RestartsLeft");
            }
            catch (System.Exception ex)
            {
                Log.Error(LogModule.Ui, "Cannot cancel UBO: " + ex.Message);
            }
        }

        /// <summary>
        /// Step 1 checks the executable and the core library against the two accepted signer names
        /// synchronously; a failure returns false and the constructor exits. Step 2 checks eleven
        /// more assemblies on a background task. This method returns true without waiting for it,
        /// and a later failure ends the process with code 0.
        /// </summary>
        private bool VerifyAssemblies()
        {
            var assembliesToCheck = new ReadOnlyCollection<string>(
                new[]
                    {
                        System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.SystemSpeedup.UI.Popup.exe"),
                        System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.SystemSpeedup.Core.Common.Library.dll"),
                    });
            using (var authenticationVerifier = new AssemblyLoadVerifier(AppDomain.CurrentDomain,
                System.Diagnostics.Process.GetCurrentProcess().ProcessName,
                new[]
                {
                    "Sample Vendor Holding",
                    "Sample Vendor",
                }))
            {
                // Verify file authenticity
                if (!authenticationVerifier.LockAndVerifyAssemblies(assembliesToCheck))
                {
                    Log.Error(LogModule.Security, "File signature verification step 1 failed");
                    return false;
                }
            }

            var step2Assemblies = new ReadOnlyCollection<string>(
                new[]
                {
                    System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.SystemSpeedup.UI.Common.dll"),
                    System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.SystemSpeedup.UI.Resources.dll"),
                    System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.SystemSpeedup.UI.Styles.Standard.dll"),
                    System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.SystemSpeedup.UI.ViewModels.dll"),
                    System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.SystemSpeedup.UI.Views.dll"),
                    System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.SystemSpeedup.Core.Client.Services.dll"),
                    System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.SystemSpeedup.Infrastructure.Common.dll"),
                    System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.SystemSpeedup.Infrastructure.WPF.dll"),
                    System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.SystemSpeedup.Infrastructure.Exception.dll"),
                    System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes.dll"),
                    System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.SystemSpeedup.Infrastructure.Presentation.ViewModel.dll"),
                });
            TaskFactory.Start(System.Reflection.MethodBase.GetCurrentMethod().Name,
                () =>
                {
                    using (var authenticationVerifier = new AssemblyLoadVerifier(AppDomain.CurrentDomain,
                            System.Diagnostics.Process.GetCurrentProcess().ProcessName,
                            new[]
                            {
                                "Sample Vendor Holding",
                                "Sample Vendor",
                            }))
                    {
                        // Verify file authenticity
                        if (!authenticationVerifier.LockAndVerifyAssemblies(step2Assemblies))
                        {
                            Log.Error(LogModule.Security, "File signature verification step 2 failed");
                            Environment.Exit(0);
                        }
                    }
                });
            return true;
        }
    }
}
