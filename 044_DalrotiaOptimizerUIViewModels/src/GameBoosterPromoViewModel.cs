/*
 * Backs a promotion overlay for the game booster feature. Both commands first hide the overlay
 * through the main window registered in the container. The open command then switches the main
 * window's view model to the game booster tab and runs that plugin. CanShow always returns true,
 * so this promo sets no condition of its own.
 */
using Dalrotia.Optimizer.Infrastructure.Presentation;
using Dalrotia.Optimizer.UI.Common;
using Dalrotia.Optimizer.UI.Resources.Text;
using Dalrotia.Optimizer.UI.ViewModels.Utilities;
using Microsoft.Practices.Unity;
using System.Windows.Input;

namespace Dalrotia.Optimizer.UI.ViewModels
{
    public class GameBoosterPromoViewModel : ViewModel2, ICanShow
    {
        public object Texts
        {
            get
            {
                return Container.Resolve<Localization>();
            }
        }

        public ICommand OpenCommand
        {
            get
            {
                return GetCommand("OpenCommand", () =>
                {
                    var mainWindow = Container.Resolve<INewFeatureOverlay>("MainWindow");
                    mainWindow.HideNewFeature();
                    // The view model is resolved as object under its registered name and then
                    // cast, so a registration of any other type throws InvalidCastException here.
                    var mvm = (MainWindowViewModel)Container.Resolve<object>("MainWindowViewModel");
                    mvm.SetActiveTab(Dalrotia.Optimizer.UI.Common.MainPages.GameBooster);
                    PluginsHelper.Execute(OptimizerPlugins.GameBooster, true);
                });
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                return GetCommand("CancelCommand", () =>
                {
                    var mainWindow = Container.Resolve<INewFeatureOverlay>("MainWindow");
                    mainWindow.HideNewFeature();
                });
            }
        }

        public bool CanShow()
        {
            return true;
        }
    }
}
