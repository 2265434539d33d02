/*
 * Shows the boot-time result popup using numbers passed on the process command line. CreateDialog
 * registers and resolves the dialog and its view model in the Unity container. It then parses six
 * values from command-line positions 2 to 7, notifies a running main window with a message, and
 * copies the values into the view model. A zero current boot time makes CreateDialog return null.
 * Closing the dialog may open the main UI on the services tab, and it always calls ReleaseDialog.
 */
using System;
using System.Linq;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.UI.Common;
using Dalrotia.Optimizer.UI.Resources.Text;
using Dalrotia.Optimizer.UI.Views;
using Dalrotia.Optimizer.UI.ViewModels;
using Dalrotia.Optimizer.Common.Native;
using Dalrotia.Optimizer.Common.Tools;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.UI.Popup
{
    public class BootTimeDialogManager : DialogManager
    {
        /// <summary>
        /// These fields hold the result of the latest command-line parse. GetBootTimeFromCmdLine
        /// resets all of them to zero or false first, so a failed parse leaves defaults rather than
        /// earlier values.
        /// </summary>
        private uint _bootTimeCurrent;
        private uint _bootTimeLastOptimized;
        private uint _bootTimeMin;
        private uint _bootTimeMax;
        private bool _ultraOptimized;
        private uint _bootTimeLastNotOptimized;

        public BootTimeDialogManager(IUnityContainer container)
            : base(container)
        {
            PopupType = PopupDialogType.BootTimeResult;
        }
        /// <summary>
        /// The flag passed to the base ShowDialog is the negation of _ultraOptimized, and only
        /// GetBootTimeFromCmdLine sets that field.
        /// </summary>
        public override void Initialize() { ShowDialog(!_ultraOptimized); }
        public override void Uninitialize()
        {
        }
        public override PopupDialog CreateDialog()
        {
            try
            {
                // Both registrations use container-controlled lifetime, and the dialog is
                // constructed with the BootTimeResult type as its constructor argument.
                Container.RegisterType<object, BootTimeWindowViewModel>(typeof (BootTimeWindowViewModel).Name,
                                       new ContainerControlledLifetimeManager());
                
                Container.RegisterType<IShow, PopupDialog>(PopupDialogType.BootTimeResult.ToString(),
                        new ContainerControlledLifetimeManager(),
                        new InjectionConstructor(PopupDialogType.BootTimeResult));

                var popupDialog = Container.Resolve<PopupDialog>(PopupDialogType.BootTimeResult.ToString());
                var vmBootTime = Container.Resolve<BootTimeWindowViewModel>(typeof (BootTimeWindowViewModel).Name);

                popupDialog.Container = Container;
                // The main UI opens at the services tab only when the action button was pressed
                // and the run is not ultra-optimized. ReleaseDialog runs in every case.
                popupDialog.Closed += (sender, args) =>
                {
                    if (vmBootTime.ActionButtonIsPressed && !_ultraOptimized)
                        Utils.ShowMainUi(AppStartPage.ServicesTab);
                    ReleaseDialog();
                };

                // Parsing runs before any field is read, so the checks below see this run's
                // arguments.
                GetBootTimeFromCmdLine();

                // A zero current time also results when there are too few arguments or args[2]
                // fails to parse. Returning null makes PopupDispatcher.ShowDialog end the process.
                if (_bootTimeCurrent == 0)
                    return null;

                // The main window is notified only after a nonzero current time is confirmed.
                NotifyMainUI();

                vmBootTime.CurrentTime = _bootTimeCurrent;
                vmBootTime.LastOptimizedTime = _bootTimeLastOptimized;
                vmBootTime.MinTime = _bootTimeMin;
                vmBootTime.MaxTime = _bootTimeMax;
                // Only the ultra-optimized case fills the not-optimized comparison time and marks
                // the result as improved.
                if (_ultraOptimized)
                {
                    vmBootTime.Optimized = true;
                    vmBootTime.LastNotOptimizedTime = _bootTimeLastNotOptimized;
                    vmBootTime.IsImproved = true;
                }

                return popupDialog;
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.PopupDispatcher, "Can't create BootTimeWindow, " + ex.Message);
                return null;
            }
        }

        private void NotifyMainUI()
        {
            // Finds the main application window by class and localized title. A zero handle means
            // no window was found, and nothing is sent.
            var hWMainUIInstance = GlobalFunctions.FindWindowByClassAndTitleErrorHandled(
                "Dalrotia.Optimizer.UI.Application.exe", Localization.QuaneTo);

            if (hWMainUIInstance == 0) return;

            // Sends WM_USER + 3 with zero wParam and lParam.
            GlobalFunctions.SendMessage(hWMainUIInstance, (uint)UpdateMessages.WM_USER + 3, IntPtr.Zero, IntPtr.Zero);
        }

        private void GetBootTimeFromCmdLine()
        {
            _bootTimeCurrent = 0;
            _bootTimeLastOptimized = 0;
            _bootTimeMin = 0;
            _bootTimeMax = 0;
            _ultraOptimized = false;
            _bootTimeLastNotOptimized = 0;

            var args = Environment.GetCommandLineArgs();
            // Index 0 is the program and index 1 is not read here, so eight entries are needed.
            // Example: app X 42 30 20 90 1 55 gives current 42, last optimized 30, min 20, max 90,
            // ultra true and last not optimized 55.
            if (args.Count () < 8)
            {
                Log.Error(LogModule.BootTimePopup, "Wrong BootTimeWindow arguments (" + args.Count() + ")");
                return;
            }

            try
            {
                // Each conversion throws on text that is non-numeric, negative or too large for
                // uint. The catch keeps the fields already assigned, so a bad args[4] keeps
                // current and last optimized but leaves min and max at 0.
                _bootTimeCurrent = Convert.ToUInt32(args[2]);
                _bootTimeLastOptimized = Convert.ToUInt32(args[3]);
                _bootTimeMin = Convert.ToUInt32(args[4]);
                _bootTimeMax = Convert.ToUInt32(args[5]);
                // Only the exact value 1 counts as ultra-optimized; any other number gives false.
                _ultraOptimized = Convert.ToUInt32(args[6]) == 1;
                _bootTimeLastNotOptimized = Convert.ToUInt32(args[7]);
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.BootTimePopup, "Invalid BootTimeWindow arguments: " + ex.Message);
            }
        }
    }
}
