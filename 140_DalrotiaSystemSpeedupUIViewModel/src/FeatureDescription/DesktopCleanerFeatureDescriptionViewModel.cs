/*
 * View model for a feature description dialog that offers the localized texts and a close command.
 * The close command hands PreviousView and PreviousDisableMenu to the main window view model, so
 * whoever opens the dialog needs to set both first.
 */
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.ViewModels.FeatureDescription
{
    public class DesktopCleanerFeatureDescriptionViewModel : ViewModel2
    {
        public object Texts => this.Container.Resolve<Localization>();

        public string PreviousView { get; set; }
        public bool PreviousDisableMenu { get; set; }

        public System.Windows.Input.ICommand CloseDescriptionDialogCommand => this.GetCommand("CloseDescriptionDialogCommand", () =>
        {
            // revert function to go back to the previous page 
            var mainWindowViewModel = this.Container.IsRegistered<object>(nameof(MainWindowViewModel)) ? this.Container.Resolve<object>(nameof(MainWindowViewModel)) as MainWindowViewModel : null;
            // If no MainWindowViewModel is registered under that name, or the object is of another
            // type, the command does nothing and the dialog stays open.
            if (mainWindowViewModel != null)
            {
                mainWindowViewModel.SetContentView(PreviousView, PanelAnimationInfo.Animation.Dissolve, PanelAnimationInfo.Direction.Up, PreviousDisableMenu);
            }
        });
    }
}
