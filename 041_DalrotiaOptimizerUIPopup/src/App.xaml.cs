#pragma warning disable 1591

namespace Dalrotia.Optimizer.UI.Popup
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Windows;
    using System.Windows.Interop;
    using System.Windows.Media;
    using System.Windows.Threading;

    using Dalrotia.Optimizer.Common.Native;
    using Dalrotia.Optimizer.Common.Tools;
    using Dalrotia.Optimizer.Core.Common.Library;
    using Dalrotia.Optimizer.Core.Services.Interface;
    using Dalrotia.Optimizer.Infrastructure.Exception;
    using Dalrotia.Optimizer.UI.Common;
    using Dalrotia.Optimizer.UI.ViewModels;

    using Microsoft.Practices.Prism.Modularity;
    using Microsoft.Practices.Unity;

    using Tools = Dalrotia.Optimizer.Common.Tools;

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : IApplication
    {
        /// <summary>
        /// IOC container.
        /// </summary>
        private UnityContainer _container;

        /// <summary>
        /// Single instance.
        /// </summary>
        private SingleInstance _singleInstance;

        /// <summary>
        /// Popup single instance.
        /// </summary>
        private SingleInstance _popupInstance;
        
        /// <summary>
        /// Popup dispatcher.
        /// </summary>
        private PopupDispatcher _popupDispatcher;

        /// <summary>
        /// Type of popup to show.
        /// </summary>
        private readonly PopupDialogType _popupDialog;

        /// <summary>
        /// Feature for which to display the notification.
        /// </summary>
        private readonly FeatureUsedFeature _featureUsed;

        /// <summary>
        /// Session ending flag.
        /// </summary>
        private bool _isSessionEnding;

        /// <summary>
        /// The app constructor.
        /// </summary>
        public App()
        {
            DispatcherUnhandledException += App_DispatcherUnhandledException;

            Tools.Log.Init("Optimizer", "Optimizer");

            if (Application.Current != null)
            {
                Application.Current.SessionEnding += App_OnSessionEnding;
            }

            var cmdLine = Environment.GetCommandLineArgs();
            if (cmdLine.Length < 2)
            {
                Tools.Log.Error(LogModule.Popup, "Invalid command line parameters");
                Environment.Exit((int)ExitCode.InvalidCommandLine);
                return;
            }
            
            // The first argument names either a popup type or a used feature. TryParse resets its
            // out value to default on failure and the second parse runs only when the first fails,
            // so exactly one of the two fields carries a parsed value and the other keeps its enum
            // default.
            if (!Enum.TryParse(cmdLine[1], out _popupDialog)
                && !Enum.TryParse(cmdLine[1], out _featureUsed))
            {
                Tools.Log.Error(LogModule.Popup, "Unsupported command line parameters");
                Environment.Exit((int)ExitCode.UnsupportedCommandLine);
                return;
            }

            Tools.Log.Info(LogModule.Popup, "Dialog: " + _popupDialog);
            // The third argument selects a one-shot action that runs without showing any window,
            // as in "RebootNotification donotshowagain".
            if (cmdLine.Length >= 3 && cmdLine[2].Equals("donotshowagain", StringComparison.InvariantCultureIgnoreCase))
            {
                Tools.Log.Info(LogModule.Popup, "Do not show again by " + _popupDialog, false);
                OnDoNotShowAgain();
                Environment.Exit(0);
                return;
            }

            if (cmdLine.Length >= 3 && cmdLine[2].Equals("cancelultrabootoptimization", StringComparison.InvariantCultureIgnoreCase))
            {
                Tools.Log.Info(LogModule.Popup, "Cancel UBO by " + _popupDialog, false);
                CancelUltraBootOptimization();
                Environment.Exit(0);
                return;
            }

            // Tracking needs a fourth argument naming the event kind, as in "<popup> mixpanel
            // ShowScreen".
            if (cmdLine.Length >= 4 && cmdLine[2].Equals("mixpanel", StringComparison.InvariantCultureIgnoreCase))
            {
                Tools.Log.Info(LogModule.Popup, string.Format("Mixpanel {0} event by {1}", cmdLine[3], cmdLine[1]), false);
                if (cmdLine[3].Equals("ShowScreen", StringComparison.InvariantCultureIgnoreCase))
                {
                    // For RebootNotification this sends the value "RebootNotification:shown".
                    SendMixpanelEvent("Show Screen", _popupDialog + ":shown");
                }
                else if (cmdLine[3].Equals("Action", StringComparison.InvariantCultureIgnoreCase))
                {
                    SendMixpanelEvent("Button Click", _popupDialog + ":action button");
                }
                else if (cmdLine[3].Equals("DoNotShowAgain", StringComparison.InvariantCultureIgnoreCase))
                {
                    SendMixpanelEvent("Button Click", _popupDialog + ":disabled");
                }
                else if (cmdLine[3].Equals("FeatureUsed", StringComparison.InvariantCultureIgnoreCase))
                {
                    // This uses _featureUsed, which holds a parsed value only when the first
                    // argument did not parse as a popup type.
                    SendMixpanelEvent("Active Product", _featureUsed.ToString().ToLowerInvariant());
                }
                else
                {
                    Tools.Log.Error(LogModule.Popup, string.Format("Unsupported mixpanel event type: {0}", cmdLine[3]));
                }
                Environment.Exit(0);
                return;
            }

            // The opt-out, boot-cancel and tracking modes above all exit before this check, so
            // they run even in silent mode or while a full-screen app is running.
            if (!CanShowPopup())
            {
                Tools.Log.Info(LogModule.Popup, "Skipping popup", false);
                Environment.Exit(0);
                return;
            }

            // Creates the session-local instance that WaitForAnyRunningPopupClosed uses to detect
            // another popup of any type.
            ReinitSingleInstance();
        }


        /// <summary>
        /// Gets the settings location for the popup to be showed.
        /// </summary>
        /// <returns>
        /// A tuple containing the settings location for the show/hide status flag for the popup.<br/>
        /// Item1 - subkey name;<br/>
        /// Item2 - value name;<br/>
        /// Item3 - value.
        /// </returns>
        private Tuple<string, string, string> GetPopupSettingLocation()
        {
            switch (_popupDialog)
            {
                case PopupDialogType.RebootNotification:
                    return Tuple.Create("BootOptimizer", "ShowBootTime", "1"); // constant in .NET

                case PopupDialogType.StartupGuardNotification:
                    return Tuple.Create("BootOptimizer", "StartupGuardNotifications", "1"); // constant in .NET

                case PopupDialogType.CareResultsNotification:
                    return Tuple.Create("SystemCare", "ShowCleanupResults", "1"); // constant in .NET
            }

            // Any other popup type has no opt-out. OnDoNotShowAgain writes nothing for it and
            // CanShowPopup skips the show/hide check.
            return null;
        }

        /// <summary>
        /// Updates the do not show again flag for the current popup.
        /// </summary>
        private void OnDoNotShowAgain()
        {
            try
            {
                var loc = GetPopupSettingLocation();
                if (loc != null &&
                    !string.IsNullOrWhiteSpace(loc.Item1) &&
                    !string.IsNullOrWhiteSpace(loc.Item2))
                {
                    var settingsUiKey = Path.Combine(GlobalDefinitions.OptimizerRegKey, loc.Item1);
                    // 0 marks the popup as disabled for CanShowPopup. The key is the BootOptimizer
                    // or SystemCare subkey under the optimizer key.
                    RegistryHelper.WriteInteger(settingsUiKey, loc.Item2, 0);
                }
            }
            catch (Exception ex)
            {
                Tools.Log.Error(LogModule.Popup, "Cannot write do not show again flag: " + ex.Message);
            }
        }

        /// <summary>
        /// Checks if the popup can be shown or not.
        /// </summary>
        /// <returns>true if the popup can be shown, false otherwise.</returns>
        private bool CanShowPopup()
        {
            try
            {
                var settingsUIKey = Path.Combine(GlobalDefinitions.OptimizerRegKey, "UserInterface"); // constant in .NET

                // check silent mode for the popup unless it's a reboot, unfinished care or update one
                if (RegistryHelper.ReadInteger(settingsUIKey, "SilentMode", 0) == 1 &&
                    _popupDialog != PopupDialogType.RebootNotification &&
                    _popupDialog != PopupDialogType.CareUnfinishedNotification &&
                    _popupDialog != PopupDialogType.ProductUpdateNotification)
                {
                    Tools.Log.Info(LogModule.Popup, "Silent mode is enabled", false);
                    return false;
                }

                // check show/hide state for the popup
                var loc = GetPopupSettingLocation();
                if (loc != null &&
                    !string.IsNullOrWhiteSpace(loc.Item1) &&
                    !string.IsNullOrWhiteSpace(loc.Item2))
                {
                    var settingsKey = Path.Combine(GlobalDefinitions.OptimizerRegKey, loc.Item1); // constant in .NET
                    // Item3 is the default when the value is missing, so a popup counts as
                    // disabled only after an explicit 0, as written by OnDoNotShowAgain.
                    if (RegistryHelper.ReadInteger(settingsKey, loc.Item2, loc.Item3) == 0)
                    {
                        Tools.Log.Info(LogModule.Popup, "Popup is disabled", false);
                        return false;
                    }
                }

                if (Utils.IsFullScreenAppRunning())
                {
                    Tools.Log.Info(LogModule.Popup, "Full screen application is running", false);
                    return false;
                }
            }
            catch (Exception ex)
            {
                Tools.Log.Error(LogModule.Popup, "Cannot evaluate show flag: " + ex.Message);
            }

            // An exception while reading the flags falls through to here, so a registry failure
            // shows the popup rather than suppressing it.
            return true;
        }

        /// <summary>
        /// Closes any instance of the current popup. This is a hard closing method and will kill the other one.
        /// Use this only as a last resort when we want to replace the popup.
        /// </summary>
        private void CloseAnyRunningPopups()
        {
            try
            {
                var processes = Process.GetProcessesByName(Path.GetFileNameWithoutExtension("Dalrotia.Optimizer.UI.Popup.exe"));
                if (processes.Any())
                {
                    var sessionId = Process.GetCurrentProcess().SessionId;
                    var id = Process.GetCurrentProcess().Id;

                    foreach (var process in processes)
                    {
                        // Only popups in this user session are killed, and never this process
                        // itself.
                        if (process.SessionId == sessionId && process.Id != id && !process.HasExited)
                        {
                            process.Kill();
                            System.Threading.Thread.Sleep(100); // required for the single instance to work
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Tools.Log.Error(LogModule.Popup, "Cannot close any running popup: " + ex.Message);
            }
        }

        /// <summary>
        /// Reinit the single instance. 
        /// </summary>
        /// <param name="global">
        /// Global / local name. Global names can be opened only from sessions where SeCreateGlobalPrivilege
        /// is already present (interactive user). Local names can be opened from all sessions.
        /// </param>
        private void ReinitSingleInstance(bool global = false)
        {
            Tools.Log.Verbose(LogModule.Infrastructure, string.Format("Reinit of single instance ({0})", global));
            try
            {
                if (_singleInstance != null)
                {
                    // The old instance is released before a new one is made, so this process never
                    // holds two at once.
                    _singleInstance.Dispose();
                }

                _singleInstance = new SingleInstance(GetType().Assembly.GetName().Name, global);
            }
            catch (Exception ex)
            {
                Tools.Log.Error(LogModule.Popup, "Cannot init single instance: " + ex.Message);
            }
        }

        /// <summary>
        /// Checks if the popup is shown or not. The checking is done via a local single instance.
        /// </summary>
        private bool IsShownPopupThisPopup()
        {
            try
            {
                // The probe uses the per-type name that OnStartup holds in _popupInstance while a
                // popup is shown. The using block releases it at once so the probe itself never
                // holds the name.
                using (var sig = new SingleInstance(GetType().Assembly.GetName().Name + _popupDialog, false))
                {
                    return !sig.IsFirst;
                }
            }
            catch (Exception ex)
            {
                Tools.Log.Error(LogModule.Popup, "Cannot check if popup is already shown: " + ex.Message);
                // On failure the popup counts as already shown, so the caller replaces the running
                // one instead of waiting.
                return true;
            }
        }

        /// <summary>
        /// Waits for any running instance of the popup to close.
        /// </summary>
        /// <returns>true if the wait succeeded, false otherwise.</returns>
        private bool WaitForAnyRunningPopupClosed()
        {
            // Returning true here leaves the caller to re-check IsFirst, because the replace paths
            // below may still find the name held.
            var isAlreadyRunning = !_singleInstance.IsFirst;
            if (!isAlreadyRunning)
            {
                return true;
            }

            // unfinished care and upgrade popups always replace the current popup
            if (_popupDialog == PopupDialogType.CareUnfinishedNotification ||
                _popupDialog == PopupDialogType.ProductUpdateNotification)
            {
                Tools.Log.Info(LogModule.Infrastructure, "Closing an already running popup instance", false);
                CloseAnyRunningPopups();

                ReinitSingleInstance();
                return true;
            }

            // maybe the popup with the same type is already shown
            if (IsShownPopupThisPopup())
            {
                Tools.Log.Info(LogModule.Infrastructure, "Replacing an already running popup instance", false);
                CloseAnyRunningPopups();

                // Gives the killed popup time to release its names before this process re-checks.
                Thread.Sleep(1000);
                ReinitSingleInstance();
                return true;
            }

            // a different popup is shown, wait for it
            var r = new Random();
            var timeoutLeft = 300000;
            // Random delays of 1 to 3 s mean several waiting instances re-check at different
            // moments. The 300000 ms budget is 5 minutes, about 150 polls at an average 2 s.
            while (isAlreadyRunning)
            {
                var wait = r.Next(1000, 3000);
                Tools.Log.Info(LogModule.Infrastructure, string.Format("Waiting for an already running popup instance to be closed ({0})", wait), false);
                Thread.Sleep(wait);

                // IsFirst is read from a newly created instance, so recreating it is how each poll
                // re-tests whether the other popup has gone.
                ReinitSingleInstance();
                isAlreadyRunning = !_singleInstance.IsFirst;

                timeoutLeft -= wait;
                if (timeoutLeft <= 0)
                {
                    Tools.Log.Error(LogModule.Infrastructure, "Timeout waiting for an already running popup instance reached");
                    return false;
                }

                // The session-ending flag is only read after each sleep, so the abort can come up
                // to 3 s after the event.
                if (_isSessionEnding)
                {
                    Tools.Log.Warning(LogModule.Infrastructure, "Current user session is ending, abort waiting");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Cancels the current boot optimization.
        /// </summary>
        private void CancelUltraBootOptimization()
        {
            try
            {
                var settingsBoot = Path.Combine(GlobalDefinitions.OptimizerRegKey, "BootOptimizer");
                // The -1 is written before the delete, so if DeleteValue throws, RestartsLeft is
                // left at -1 rather than at its old count.
                RegistryHelper.WriteInteger(settingsBoot, "RestartsLeft", -1);
                RegistryHelper.DeleteValue(settingsBoot, "RestartsLeft");
            }
            catch (Exception ex)
            {
                Tools.Log.Error(LogModule.Popup, "Cannot cancel UBO: " + ex.Message);
            }
        }

        /// <summary>
        /// Sends a mixpanel event.
        /// </summary>
        /// <param name="name">
        /// The name of the mixpanel event.
        /// </param>
        /// <param name="value">
        /// The value for the mixpanel event.
        /// </param>
        public void SendMixpanelEvent(string name, string value)
        {
            try
            {
                Tools.Log.Verbose(LogModule.Popup, string.Format("Sending tracking event {0} ({1})", name, value));

                var data = string.Format("{0}={1}", MixpanelEventKey.Action, value);
                ApiMixpanel.MixpanelV1NewEvent(4, name, data);
                // Events are flushed at once because the tracking mode exits right after this
                // call.
                ApiMixpanel.MixpanelV1FlushEvents();
            }
            catch (Exception ex)
            {
                Tools.Log.Error(LogModule.Popup, "Tracking error: " + ex.Message);
            }
        }

        /// <summary>
        /// Occurs on session ending.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="sessionEndingCancelEventArgs">
        /// The session ending event args.
        /// </param>
        private void App_OnSessionEnding(object sender, SessionEndingCancelEventArgs sessionEndingCancelEventArgs)
        {
            Tools.Log.Verbose(LogModule.Popup, "Received session ending event");

            if (sessionEndingCancelEventArgs != null)
            {
                // Setting Cancel to false lets the logoff proceed. The flag then makes a pending
                // wait give up.
                sessionEndingCancelEventArgs.Cancel = false; // we do not want to cancel the session shut down
            }

            _isSessionEnding = true;
        }

        /// <summary>
        /// Occurs on an unhandled exception.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The unhandled exception event args.
        /// </param>
        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // We need to log the error first because the service may crash the app and we will not have a log for it
            Tools.Log.Fatal(LogModule.Application, "App_DispatcherUnhandledException: " + e.Exception.Message + "\n" + e.Exception.StackTrace);

            if (_container != null && _container.IsRegistered<IExceptionService>() && e.Exception != null)
            {
                _container.Resolve<IExceptionService>().HandleException(e.Exception);
            }

            // Marking the exception handled keeps the popup process running. Before OnStartup
            // builds the container, exceptions are only logged.
            e.Handled = true;
        }

        /// <overrides>
        /// Handles the StartUp event.
        /// </overrides>
        protected override void OnStartup(StartupEventArgs e)
        {
            try
            {
                Tools.Log.Info(LogModule.Infrastructure, "OnStartup...", false);
                base.OnStartup(e);

                // The render mode must be set before any window is created by the dispatcher
                // below.
                if (Utilities.IsHardwareAccelerationDisabled())
                {
                    Tools.Log.Info(LogModule.Popup, "Forcing software rendering for UI", false);
                    RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
                }

                // Culture is applied before the popup UI is built so it loads in the selected
                // language.
                TaskFactory.CultureCode = Language.GetSelectedLanguage().CultureCode;
                GlobalFunctions.SetCulture(TaskFactory.CultureCode);

                // Impersonation happens before the single-instance wait.
                if (!ProcessLauncher.ImpersonateSelfToCurrentUser())
                {
                    Tools.Log.Error(LogModule.Popup, "Cannot run under local system account");
                    Environment.Exit((int)ExitCode.LocalSystem);
                }

                if (!WaitForAnyRunningPopupClosed())
                {
                    Tools.Log.Warning(LogModule.Popup, "Popup cannot be show because of other popups / ending user session");
                    Environment.Exit((int)ExitCode.PopupSkipped);
                }

                // Even after a successful wait, the name may still be held, for example when a
                // killed popup has not released it yet.
                if (!_singleInstance.IsFirst)
                {
                    Tools.Log.Info(LogModule.Infrastructure, "There is already another instance running", false);
                    Environment.Exit((int)ExitCode.WaitTimedOut);
                }

                Tools.Log.Info(LogModule.Core, "OnStartup init container", false);
                _container = new UnityContainer();
                _container.RegisterInstance<IApplication>(this);
                _container.RegisterInstance(Dispatcher.CurrentDispatcher, new ContainerControlledLifetimeManager());

                // Registering the module just for its utility functions
                _container.RegisterType<IModule, global::Dalrotia.Optimizer.Infrastructure.Exception.Module>(
                    typeof(global::Dalrotia.Optimizer.Infrastructure.Exception.Module).FullName,
                    new ContainerControlledLifetimeManager());

                // Registering the module does not run it, so it is resolved and initialized
                // explicitly.
                _container.Resolve<IModule>(typeof(global::Dalrotia.Optimizer.Infrastructure.Exception.Module).FullName)
                    .Initialize();
                
                Tools.Log.Info(LogModule.Infrastructure, "ShowDialog", false);
                // This name stays held until OnExit, so a later instance of the same popup type
                // detects it and replaces this process.
                _popupInstance = new SingleInstance(GetType().Assembly.GetName().Name + _popupDialog, false);
                _popupDispatcher = new PopupDispatcher(_container);
                _popupDispatcher.ShowDialog(_popupDialog, true);
            }
            catch (Exception ex)
            {
                Tools.Log.Error(LogModule.Popup, "OnStartup exception: " + ex.Message);
                Shutdown();
            }
        }

        /// <overrides>
        /// Handles the exit event.
        /// </overrides>
        protected override void OnExit(ExitEventArgs e)
        {
            Tools.Log.Info(LogModule.Popup, "OnExit", false);

            try
            {
                _popupDispatcher = null;
                _container.Dispose();
                _popupInstance.Dispose();
                _singleInstance.Dispose();
            }
            catch (Exception ex)
            {
                Tools.Log.Error(LogModule.Popup, "OnExit exception: " + ex.Message);
            }

            // base.OnExit is outside the try so it runs even if disposal throws.
            base.OnExit(e);
        }
    }
}
