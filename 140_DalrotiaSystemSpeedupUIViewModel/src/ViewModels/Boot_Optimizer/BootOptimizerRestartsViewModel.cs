/*
 * Backs the page that offers to restart Windows for boot optimization: it shows the planned number
 * of restarts, read from the registry, and lets the user either return to the boot optimizer
 * dashboard or restart at once through the utilities service.
 */
using System.Windows.Input;

using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels.Boot_Optimizer
{
    public class BootOptimizerRestartsViewModel : ViewModel2
    {
        [Microsoft.Practices.Unity.Dependency]
        public Core.Services.Interface.IUtilsServiceClient UtilsService { get; set; }

        public object Texts
        {
            get { return Container.Resolve<Localization>(); }
        }

        public string NumberOfRestarts {
            get {
                // Read on every access from the BootOptimizer subkey under the application's
                // registry key, with "5" passed as the default. The integer is returned as text so
                // it can fill the description's format placeholder.
                return Core.Common.Library.RegistryHelper.ReadInteger(System.IO.Path.Combine(Core.Common.Library.GlobalDefinitions.RegKey, "BootOptimizer"),
                    "NumberOfRestarts", "5").ToString();
            }
        }

        public string RestartText => Localization.AutoRestarts;

        public string ReadyForRestartsDescription => string.Format(Localization.ReadyForRestartsDescription, NumberOfRestarts);

        /// <summary>Close view</summary>
        public ICommand LaterCommand
        {
            get
            {
                return GetCommand("LaterCommand", () =>
                {
                    var vm = Container.Resolve<object>("BootOptimizerViewModel") as BootOptimizerViewModel;
                    if (vm != null)
                        vm.SetActivePage("BootOptimizerDashboard");
                });
            }
        }

        public ICommand StartNowCommand
        {
            get
            {
                return GetCommand("StartNowCommand", () =>
                {
                    Optimizer.Common.Tools.Log.Verbose(Optimizer.Common.Tools.LogModule.BootOptimizer, "Restarting Windows ...");
                    // The log entry is written first, so it is recorded before the restart request
                    // is sent.
                    UtilsService.RestartWindows();
                });
            }
        }

    }
}
