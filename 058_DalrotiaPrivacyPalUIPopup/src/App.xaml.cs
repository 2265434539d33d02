/*
 * Runs a single command-line popup for PrivacyPal, or sends one tracking event for a popup. The
 * constructor sets up logging, the session-ending hook and a single-instance object. OnStartup
 * then runs its checks in order: popup type parsed, tracking-only call, system account, show
 * rules, language, single instance. Each failed check ends the process with its own exit code. If
 * all pass, it builds a Unity container, initializes the module and shows the dialog resolved from
 * that container.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using Dalrotia.Optimizer.Common.Native;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.PrivacyPal.Core.CommonUtils;
using Dalrotia.PrivacyPal.Core.Contracts;
using Dalrotia.PrivacyPal.Infrastructure.Exception;
using Dalrotia.PrivacyPal.UI.Common;
using Dalrotia.PrivacyPal.UI.ViewModels;
using Dalrotia.PrivacyPal.UI.Views.Windows;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;
using SingleInstance = Dalrotia.Optimizer.Core.Common.Library.SingleInstance; // Optimizer's, in 043

namespace Dalrotia.PrivacyPal.UI.Popup
{
    public partial class App
    {
        /// <summary>
        /// Parsed from the first command-line argument in OnStartup; CanShowPopup, the tracking
        /// event values and the per-type instance name all read it later.
        /// </summary>
        private PopupDialogType _popupDialog;
        private UnityContainer _container;
        /// <summary>
        /// Named after the assembly only, so it is shared by all popup types; OnStartup reads
        /// IsFirst to exit with code 2 when another instance exists.
        /// </summary>
        private SingleInstance _singleInstance;
        /// <summary>
        /// Held in a field so it lives as long as the process; unlike _singleInstance, its name
        /// includes the popup type.
        /// </summary>
        private SingleInstance _popupInstance;
        private bool _isSessionEnding;

        public App()
        {
            // global exception handling
            DispatcherUnhandledException += App_DispatcherUnhandledException;

            // logging
            var args = Environment.GetCommandLineArgs();
            // GetCommandLineArgs includes the executable path at index 0, so args[1] is the popup
            // type; OnStartup's e.Args has no path, so the same value is e.Args[0] there.
            var logSuffix = args.Length > 1 ? $"Popup type: {args[1]}" : "";
            Log.Init("PrivacyPal", "PrivacyPal", true); // 043's Log.Init has no header-line form (116's copy has): the line is logged next
            Log.Info(LogModule.POPUP, logSuffix, true);

            // session ending management
            if (Current != null)
            {
                Current.SessionEnding += App_OnSessionEnding;
            }
            
            ReinitSingleInstance(false);
        }

        private void ReinitSingleInstance(bool global)
        {
            Log.Verbose(LogModule.POPUP, $"Reinit of single instance ({global})");
            try
            {
                // Any earlier instance is disposed before a new one with the same name is created.
                _singleInstance?.Dispose();
                _singleInstance = new SingleInstance(typeof(App).Assembly.GetName().Name, global);
            }
            catch (Exception ex)
            {
                // On failure the field stays null or keeps an already disposed object.
                Log.Error(LogModule.UI, "Cannot init single instance: " + ex.Message);
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            try
            {
                Log.Info(LogModule.POPUP, "OnStartup...");
                base.OnStartup(e);

                // the app should is launched with popup type parameter
                if (e.Args.Length == 0)
                {
                    Log.Warning(LogModule.UI, "Invalid command line parameters");
                    // Exit codes mark why the process ended: 5 no arguments, 4 unknown popup type,
                    // 3 started as system, 2 another instance, 0 a tracking call or a popup that
                    // is not shown.
                    Environment.Exit(5);
                }

                if (!Enum.TryParse(e.Args[0], out _popupDialog))
                {
                    Log.Error(LogModule.UI, "Unsupported command line parameters");
                    Environment.Exit(4);
                }

                // Must follow the enum parse, because the tracking event values are built from
                // _popupDialog.
                if (CheckAndSendMixpanelEvent(e.Args))
                {
                    Environment.Exit(0);
                }

                // popup should be launched by agent, restart otherwise
                if (Impersonate.IsSystemContext())
                {
                    Log.Info(LogModule.UI, "Started under local system account, restarting in active user session");
                    if (!Impersonate.ImpersonateSelfToCurrentUser())
                    {
                        Log.Error(LogModule.UI, "Unable to restart in active user session");
                    }
                    Environment.Exit(3);
                }

                if (!CanShowPopup())
                {
                    Log.Info(LogModule.UI, "Skipping popup");
                    Environment.Exit(0);
                }
                else if (CommonFunctions.IsHardwareAccelerationDisabled())
                {
                    Log.Info(LogModule.UI, "Forcing software rendering for UI");
                    // Set before any window is created, so the popup is drawn in software.
                    RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
                }

                // initilize selected language
                TaskFactory.CultureCode = Language.GetSelectedLanguage().CultureCode;
                // Set before the container and dialog are built, so the UI uses the selected
                // language.
                GlobalFunctions.SetCulture(TaskFactory.CultureCode);

                // check single instance before starting
                if (!_singleInstance.IsFirst)
                {
                    Log.Info(LogModule.POPUP, "There is already another instance running");
                    Environment.Exit(2);
                }

                // initialize application and show window
                Log.Info(LogModule.DILOG, "OnStartup init container");
                _container = new UnityContainer();
                _container.RegisterInstance(Dispatcher.CurrentDispatcher, new ContainerControlledLifetimeManager());
                _container.RegisterType<IModule, Module>(typeof(Module).FullName, new ContainerControlledLifetimeManager());
                // The module is resolved by its full type name and initialized before CreateDialog
                // registers the view model and window.
                _container.Resolve<IModule>(typeof(Module).FullName).Initialize();

                // prevent second popup to show
                Log.Info(LogModule.POPUP, "ShowDialog");
                _popupInstance = new SingleInstance(typeof(App).Assembly.GetName().Name + _popupDialog.ToString(), false);
                CreateDialog().AnimatedShow();

                // increment start count and check time from installation
                if (_popupDialog == PopupDialogType.FUR)
                {
                    // FUR is also the only type whose 21-day check in CanShowPopup reads
                    // GetLastAppStart.
                    GlobalFunctions.UpdateLastAppStart();
                }
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.UI, "OnStartup exception: " + ex.Message);
                // Environment.Exit ends the process without throwing, so only real failures reach
                // this handler.
                Shutdown();
            }
        }

        private bool CheckAndSendMixpanelEvent(string[] args)
        {
            // The length check keeps args[2] in range. For "FUR mixpanel ShowScreen", this sends
            // "Show Screen" with value "FUR:shown".
            if (args.Length >= 3 && args[1].Equals("mixpanel", StringComparison.InvariantCultureIgnoreCase))
            {
                Log.Info(LogModule.UI, $"Mixpanel {args[2]} event by {args[0]}");
                if (args[2].Equals("ShowScreen", StringComparison.InvariantCultureIgnoreCase))
                {
                    SendMixpanelEvent("Show Screen", _popupDialog + ":shown");
                }
                else if (args[2].Equals("Action", StringComparison.InvariantCultureIgnoreCase))
                {
                    SendMixpanelEvent("Button Click", _popupDialog + ":action button");
                }
                else
                {
                    Log.Error(LogModule.UI, $"Unsupported mixpanel event type: {args[2]}");
                }
                // Returns true for any event type after "mixpanel", including unsupported ones, so
                // OnStartup exits with 0 and no popup is shown.
                return true;
            }
            return false;
        }

        public void SendMixpanelEvent(string name, string value)
        {
            try
            {
                Log.Verbose(LogModule.UI, $"Sending tracking event {name} ({value})");
                // The properties string has the form key=value, e.g. the popup type key followed
                // by "=FUR:shown".
                string properties = $"{MixpanelEventKey.POPUP_TYPE}={value}";
                ApiMixpanel.MixpanelV1NewEvent(3, name, properties);
                // Flushed right away because the process usually exits soon after this call.
                ApiMixpanel.MixpanelV1FlushEvents();
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.UI, "Tracking error: " + ex.Message);
            }
        }

        private bool CanShowPopup()
        {
            if (Spotlight.IsMessagingEnabled())
            {
                Log.Info(LogModule.UI, "Spotlight messaging is active - operating in silent mode");
                return false;
            }

            switch (_popupDialog)
            {
                case PopupDialogType.FUR:
                    // Uses local time. If the last start was 10 days ago, Now is before start+21
                    // days and the popup is skipped; from day 21 on, the full-screen check
                    // decides.
                    if (DateTime.Now < GlobalFunctions.GetLastAppStart().AddDays(21))
                    {
                        return false;
                    }
                    break;
                default:
                    // Every popup type other than FUR is never shown.
                    return false;
            }

            // do not interrupt presentations
            if (GlobalFunctions.IsFullScreenAppRunning())
            {
                Log.Info(LogModule.UI, "Full screen application is running");
                return false;
            }

            return true;
        }

        private PopupDialog CreateDialog()
        {
            _container.RegisterType<object, PopupDialogViewModel>(typeof(PopupDialogViewModel).Name, new ContainerControlledLifetimeManager());
            // Both registrations are container-controlled, so each name resolves to one shared
            // instance for the container's life.
            _container.RegisterType<IShow, PopupDialog>("PopupDialog", new ContainerControlledLifetimeManager());
            // The `as` cast yields null if the resolved object is not a PopupDialog.
            return _container.Resolve<IShow>("PopupDialog") as PopupDialog;
        }

        // session ending
        private void App_OnSessionEnding(object sender, SessionEndingCancelEventArgs sessionEndingCancelEventArgs)
        {
            Log.Verbose(LogModule.UI, "Received session ending event");
            // Cancel is set to false so this app never blocks logoff or shutdown.
            if (sessionEndingCancelEventArgs != null)
            {
                // let the session end
                sessionEndingCancelEventArgs.Cancel = false;
            }
            _isSessionEnding = true;
        }

        // exception handling
        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Log.Fatal(LogModule.EXCEPTION, $"App_DispatcherUnhandledException: {e.Exception.Message}\n{e.Exception.StackTrace}");

            // send report
            if (_container != null)
            {
                // Before OnStartup creates the container, or if no exception service is
                // registered, the exception is only logged.
                if (_container.IsRegistered<IExceptionService>() && e.Exception != null)
                {
                    _container.Resolve<IExceptionService>().HandleException(e.Exception, false);
                }
            }

            // Marking every dispatcher exception handled keeps the popup process running instead
            // of crashing.
            e.Handled = true;
        }
    }
}
