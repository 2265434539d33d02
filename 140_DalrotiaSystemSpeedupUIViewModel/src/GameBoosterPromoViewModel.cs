/*
 * Backs a promo overlay with two commands, and both first hide the new-feature overlay registered
 * under "MainWindow". The open command then fetches the main window view model from the container,
 * switches it to the Optimize page and runs the GameBooster plugin. Texts resolves the
 * localization object on each read, and CanShow always allows the promo.
 */
using System.Windows.Input;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class GameBoosterPromoViewModel : ViewModel2, ICanShow
    {
        public object Texts { get { return Container.Resolve<Localization>(); } }

        public ICommand OpenCommand
        {
            get
            {
                return GetCommand("OpenCommand", () =>
                {
                    Container.Resolve<INewFeatureOverlay>("MainWindow").HideNewFeature();

                    // The hard cast throws if the object registered as "MainWindowViewModel" is
                    // not a MainWindowViewModel.
                    var viewModel = (MainWindowViewModel)Container.Resolve<object>("MainWindowViewModel");
                    viewModel.SetActiveTab(MainPages.Optimize, false);
                    Utilities.PluginsHelper.Execute(Utilities.OptimizerPlugins.GameBooster, true);
                });
            }
        }

        public bool CanShow()
        {
            return true;
        }

        public ICommand CancelCommand
        {
            get
            {
                return GetCommand("CancelCommand", () =>
                {
                    Container.Resolve<INewFeatureOverlay>("MainWindow").HideNewFeature();
                });
            }
        }
    }

}
