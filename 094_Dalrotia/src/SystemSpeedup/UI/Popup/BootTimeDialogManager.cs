/*
 * Shows the boot-time popup from timing values passed on the process command line. Initialize only
 * raises the base Popup event. The dispatcher handling that event then calls CreateDialog, which
 * parses the arguments, fills a named singleton view model and returns the dialog, or null when no
 * current boot time was read. On close it may open the main UI on the boot optimizer page, then
 * raises the release notice.
 */
using System;
using System.Linq;
using System.Windows;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Dalrotia.SystemSpeedup.UI.Styles.Standard;
using Dalrotia.SystemSpeedup.UI.ViewModels;
using Dalrotia.SystemSpeedup.UI.Views;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.Popup
{
    public class BootTimeDialogManager : DialogManager
    {
        /// <summary>
        /// Sent with zero wParam and lParam, so the receiving window must recognise this id by
        /// itself.
        /// </summary>
        private const uint WmPopupButtonClicked = 1027;

        /// <summary>
        /// GetBootTimeFromCmdLine resets and refills all six fields on each CreateDialog call; a
        /// current time of 0 means no usable arguments.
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
            PopupType = PopupDialogType.SystemBootTime;
        }

        public override void Initialize()
        {
            // The fields keep their defaults until CreateDialog parses arguments, so
            // _ultraOptimized is false here on the first call and auto-close is requested.
            ShowDialog(!_ultraOptimized);
        }

        public override void Uninitialize() { }

        public override PopupDialog CreateDialog()
        {
            try
            {
                // Named registrations with ContainerControlledLifetimeManager make later Resolve
                // calls with the same name in this container return one shared instance.
                Container.RegisterType<object, BootTimeWindowViewModel>(typeof (BootTimeWindowViewModel).Name,
                    new ContainerControlledLifetimeManager());
                Container.RegisterType<IShow, PopupDialog>(PopupDialogType.SystemBootTime.ToString(),
                    new ContainerControlledLifetimeManager(),
                    new InjectionConstructor(PopupDialogType.SystemBootTime));

                var popupDialog = Container.Resolve<PopupDialog>(PopupDialogType.SystemBootTime.ToString());
                var vmBootTime = Container.Resolve<BootTimeWindowViewModel>(typeof(BootTimeWindowViewModel).Name);
                popupDialog.Container = Container;
                popupDialog.Closed += (sender, args) =>
                {
                    // Opens the optimizer only for a non-ultra-optimized result; the release
                    // notice is raised in every case.
                    if (vmBootTime.ActionButtonIsPressed && !_ultraOptimized)
                    {
                        Utils.ShowMainUi(AppStartPage.BootOptimizer);
                    }
                    ReleaseDialog();
                };

                GetBootTimeFromCmdLine();
                // Zero covers both too few arguments and a failed first conversion; returning null
                // makes PopupDispatcher.ShowDialog exit the process.
                if (_bootTimeCurrent == 0)
                {
                    return null;
                }

                // The main window is notified only once a dialog is certain to be returned.
                NotifyMainUI();

                vmBootTime.CurrentTime = _bootTimeCurrent;
                vmBootTime.LastOptimizedTime = _bootTimeLastOptimized;
                vmBootTime.MinTime = _bootTimeMin;
                vmBootTime.MaxTime = _bootTimeMax;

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
            // A result of 0 means no matching window, and then no message is sent.
            int window = GlobalFunctions.FindWindowByClassAndTitleErrorHandled("Dalrotia.SystemSpeedup.UI.Application.exe", Localization.QuaneTo);
            if (window != 0)
            {
                GlobalFunctions.SendMessage(window, WmPopupButtonClicked, IntPtr.Zero, IntPtr.Zero);
            }
        }

        private void GetBootTimeFromCmdLine()
        {
            _bootTimeCurrent = 0;
            _bootTimeLastOptimized = 0;
            _bootTimeMin = 0;
            _bootTimeMax = 0;
            _ultraOptimized = false;
            _bootTimeLastNotOptimized = 0;

            string[] args = Environment.GetCommandLineArgs();

            // args[0] is the executable path and values come from indexes 2 to 7, so fewer than 8
            // entries leaves every field 0; with 7 entries the log reads "Wrong BootTimeWindow
            // arguments (7)".
            if (args.Count() < 8)
            {
                Log.Error(LogModule.SystemCare, "Wrong BootTimeWindow arguments (" + args.Count() + ")");
                return;
            }

            try
            {
                // Conversions run in order and the first failure stops the rest: with args[2]
                // "1500" and args[3] "abc", the current time stays 1500, the later fields stay 0
                // and the dialog is still shown.
                _bootTimeCurrent = Convert.ToUInt32(args[2]);
                _bootTimeLastOptimized = Convert.ToUInt32(args[3]);
                _bootTimeMin = Convert.ToUInt32(args[4]);
                _bootTimeMax = Convert.ToUInt32(args[5]);
                // Only the exact value 1 sets ultra-optimized; 0, 2 or any other number leaves it
                // false.
                _ultraOptimized = Convert.ToUInt32(args[6]) == 1;
                _bootTimeLastNotOptimized = Convert.ToUInt32(args[7]);
            }
            catch (Exception ex)
            {
                // Exception usually came from CONVERSION
                Log.Error(LogModule.SystemCare, "Invalid BootTimeWindow arguments: " + ex.Message);
            }
        }
    }
}
