/*
 * Drives the restart-the-application screen. Restarting now shuts down the WPF application and
 * launches the same executable again, while restarting later returns to a caller-chosen view or to
 * the dashboard. The main window's help menu is disabled while this screen is shown, and hiding
 * the screen enables it again.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using Dalrotia.PrivacyPal.Core.Contracts;
using Dalrotia.PrivacyPal.Infractructure.Presentation.ViewModel;
using Dalrotia.PrivacyPal.Infrastructure.Presentation;
using Dalrotia.PrivacyPal.Infrastructure.Presentation.ViewModel;
using Dalrotia.PrivacyPal.UI.Common;
using Dalrotia.PrivacyPal.UI.Styles.Controls;
using Microsoft.Practices.Unity;

namespace Dalrotia.PrivacyPal.UI.ViewModels
{
    public class RestartAppViewModel : ViewModel2, IViewModelEvents
    {
        [Dependency]
        public IUtilsServiceClient UtilsService { get; set; }

        /// <summary>
        /// Set by whoever opens this screen. Null or empty means DashBoard, and the value is
        /// cleared after use.
        /// </summary>
        public string ViewToReturn { get; set; }

        public ICommand RestartNowCommand
        {
            get
            {
                return GetCommand("RestartNowCommand", () =>
                {
                    // The executable path is read before Shutdown so that the new process starts
                    // from this process's file. Shutdown returns to this handler, so Process.Start
                    // still runs.
                    var sourceLocation = Process.GetCurrentProcess().MainModule.FileName;
                    Application.Current.Shutdown();
                    Process.Start(sourceLocation);                    
                });
            }
        }

        public ICommand RestartLaterCommand
        {
            get
            {
                return GetCommand("RestartLaterCommand", () =>
                {
                    var view = string.IsNullOrEmpty(ViewToReturn) ? "DashBoard" : ViewToReturn;
                    var vm = Container.Resolve<object>("MainWindowViewModel") as MainWindowViewModel;
                    vm.SetContentView(view, PanelAnimationInfo.Animation.FadeScale, PanelAnimationInfo.Direction.LeftRight);
                    // Cleared so that a later visit without a new target returns to DashBoard.
                    ViewToReturn = "";
                });
            }
        }

        #region IViewModelEvents
        public bool OnShowView()
        {
            var vm = Container.Resolve<object>("MainWindowViewModel") as MainWindowViewModel;
            // Re-enabled in OnHideView, so the menu is off only while this screen is shown.
            vm.HelpMenuEnabled = false;
            return true;
        }

        public void OnHideView()
        {
            var vm = Container.Resolve<object>("MainWindowViewModel") as MainWindowViewModel;
            vm.HelpMenuEnabled = true;
        }
        #endregion
    }
}
