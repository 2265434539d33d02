/*
 * Offers two choices: restarting Windows now, which logs the step and hands the restart to the
 * utilities service, or skipping, which returns the main window to the dashboard view.
 */
using System.Windows.Input;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.PrivacyPal.Core.Contracts;
using Dalrotia.PrivacyPal.Infractructure.Presentation.ViewModel;
using Dalrotia.PrivacyPal.Infrastructure.Common;
using Dalrotia.PrivacyPal.Infrastructure.Exception;
using Dalrotia.PrivacyPal.Infrastructure.Presentation;
using Dalrotia.PrivacyPal.Infrastructure.Presentation.ViewModel;
using Dalrotia.PrivacyPal.UI.Common;
using Dalrotia.PrivacyPal.UI.Styles.Controls;
using Microsoft.Practices.Unity;

namespace Dalrotia.PrivacyPal.UI.ViewModels
{
    public class ProfileRestartViewModel : ViewModel2
    {
        [Dependency]
        public IUtilsServiceClient UtilsService { get; set; }

        public ICommand RestartNowCommand
        {
            get
            {
                return GetCommand("RestartNowCommand", () =>
                {
                    Log.Verbose(LogModule.MSG_CODE_CONTROLLER_FLOW, "Restarting Windows ...");
                    // The restart itself is carried out by the service, not by this process.
                    UtilsService.RestartWindows();
                });
            }
        }

        public ICommand SkipCommand
        {
            get
            {
                return GetCommand("SkipCommand", () =>
                {
                    // The main window view model is resolved by its registered name; the as cast
                    // yields null if that name maps to another type.
                    var vm = Container.Resolve<object>("MainWindowViewModel") as MainWindowViewModel;
                    vm.SetContentView("DashBoard", PanelAnimationInfo.Animation.FadeScale, PanelAnimationInfo.Direction.LeftRight);
                });
            }
        }
    }
}
