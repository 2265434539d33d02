/*
 * Builds the startup-change popup only when the command line carries a feature flag and
 * StartupGuardChangesCache has pending items. CreateDialog registers and resolves a popup and its
 * view model in the Unity container and passes the items to the view model. It also wires a close
 * handler that may open the main UI, records the items as ignored or shown, and releases the
 * dialog.
 */
namespace Dalrotia.SystemSpeedup.UI.Popup
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows;
    using Dalrotia.Optimizer.Common.Tools;
    using Dalrotia.SystemSpeedup.Core.Common.Library;
    using Dalrotia.SystemSpeedup.UI.Common;
    using Dalrotia.SystemSpeedup.UI.Popup.Properties;
    using Dalrotia.SystemSpeedup.UI.ViewModels;
    using Dalrotia.SystemSpeedup.UI.Views;

    using Microsoft.Practices.Unity;
    using Log = Dalrotia.Optimizer.Common.Tools.Log;
    using LogModule = Dalrotia.Optimizer.Common.Tools.LogModule;

    public class StartupGuardDialogManager : DialogManager
    {
        public StartupGuardDialogManager(IUnityContainer container)
            : base(container)
        {
            PopupType = PopupDialogType.StartupGuard;
        }

        public override void Initialize()
        {
        }

        public override void Uninitialize()
        {
        }

        public override PopupDialog CreateDialog()
        {
            try
            {
                _sessionId = Process.GetCurrentProcess().SessionId;
                // This runs first so that the feature flag is set before the view model receives
                // it; a short command line returns null here.
                if (GetValuesFromCmdLine() == false)
                {
                    Log.Info(LogModule.TRAY, "StartupGuard dialog is skipped because of invalid cmd line parameters");
                    return null;
                }

                var items = StartupGuardChangesCache.Get();
                if (items.Any() == false)
                {
                    Log.Info(LogModule.TRAY, "StartupGuard dialog is skipped, since changed items have been already shown");
                    return null;
                }

                Log.Verbose(LogModule.TRAY, "StartupGuard dialog can be shown");

                // Both registrations use ContainerControlledLifetimeManager, so each resolve below
                // returns one shared instance per name within this container.
                Container.RegisterType(typeof(object),
                    typeof(StartupGuardWindowViewModel),
                    typeof(StartupGuardWindowViewModel).Name,
                    new ContainerControlledLifetimeManager());

                Container.RegisterType<IShow, PopupDialog>(
                    PopupType.ToString(),
                    new ContainerControlledLifetimeManager(),
                    new InjectionConstructor(PopupType));

                var popup = Container.Resolve<PopupDialog>(PopupType.ToString());
                var vmStartupGuard = Container.Resolve<StartupGuardWindowViewModel>(typeof(StartupGuardWindowViewModel).Name);
                vmStartupGuard.SetChanges(items, _isFeatureEnabled);
                popup.Container = Container;
                // The handler captures items, so the same set that was shown is the one later
                // ignored or marked.
                popup.Closed += (sender, args) =>
                {
                    if (vmStartupGuard.ActionButtonIsPressed)
                    {
                        Utils.ShowMainUi(
                            _isFeatureEnabled
                                ? AppStartPage.StartupSecurity
                                : AppStartPage.UpdatersCleanup);
                    }

                    // Pressing the close button ignores the items; any other way of closing,
                    // including after the action button, marks them as shown.
                    if (vmStartupGuard.CloseButtonIsPressed)
                    {
                        StartupGuardChangesCache.Ignore(items);
                    }
                    else
                    {
                        StartupGuardChangesCache.MarkAsShown(items);
                    }

                    ReleaseDialog();
                };

                return popup;
            }
            catch (Exception ex)
            {
                // Any exception, including a non-numeric third argument, is logged here and gives
                // null instead of a dialog.
                Log.Error(LogModule.TRAY, "Can't create StartupGuardWindow, " + ex.Message);
                return null;
            }
        }

        private bool GetValuesFromCmdLine()
        {
            // The flag is reset first, so a failed argument check leaves the feature treated as
            // disabled.
            _isFeatureEnabled = false;
            var args = Environment.GetCommandLineArgs();
            // args[0] is the executable path, so three entries are needed for args[2] to exist.
            if (args.Count() < 3)
            {
                Log.Error(LogModule.TrayLogic, "Wrong StartupGuardWindow arguments (" + args.Count() + ")");
                return false;
            }

            // Convert.ToUInt32 throws on text that isn't an unsigned number; only 1 enables the
            // feature, so "0" or "2" disable it.
            _isFeatureEnabled = Convert.ToUInt32(args[2]) == 1;
            return true;
        }

        bool _isFeatureEnabled;
        int _sessionId;
    }
}
