/*
 * Backs the page shown after a boot optimization that needs restarts. It shows how many automatic
 * restarts are configured and lets the user go back to the dashboard or restart Windows at once.
 */
using System.IO;
using System.Windows.Input;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Presentation;
using Dalrotia.Optimizer.UI.Resources.Text;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.UI.ViewModels.ViewModels.Boot_Optimizer
{
    public class BootOptimizerRestartsViewModel : ViewModel2
    {
        public object Texts
        {
            get
            {
                return Container.Resolve<Localization>();
            }
        }

        [Dependency]
        public IUtilsServiceClient UtilsService { get; set; }

        public string NumberOfRestarts
        {
            get
            {
                // The count is read from the registry on every get, under the BootOptimizer subkey
                // of the optimizer key, with "5" passed as the default.
                var prefsRegKey = Path.Combine(GlobalDefinitions.OptimizerRegKey, "BootOptimizer");
                return RegistryHelper.ReadInteger(prefsRegKey, "NumberOfRestarts", "5").ToString();
            }
        }

        public string RestartText
        {
            get
            {
                return Localization.AutoRestarts;
            }
        }

        public string ReadyForRestartsDescription
        {
            get
            {
                // The description embeds the same registry count, so the registry is read again
                // here.
                return string.Format(Localization.ReadyForRestartsDescription, NumberOfRestarts);
            }
        }

        #region Commands

        public ICommand LaterCommand
        {
            get
            {
                return GetCommand(
                    "LaterCommand",
                    () =>
                        {
                            // Later returns to the dashboard through the parent view model; if the
                            // resolve gives no such view model, nothing happens.
                            var vm = Container.Resolve<object>("BootOptimizerViewModel") as BootOptimizerViewModel;
                            vm?.SetActivePage("BootOptimizerDashboard");
                        });
            }
        }

        public ICommand StartNowCommand
        {
            get
            {
                return GetCommand(
                    "StartNowCommand",
                    () =>
                        {
                            // Logs the restart before asking the utils service to restart Windows.
                            Log.Verbose(LogModule.Modules, "Restarting Windows ...");
                            UtilsService.RestartWindows();
                        });
            }
        }

        #endregion
    }
}
