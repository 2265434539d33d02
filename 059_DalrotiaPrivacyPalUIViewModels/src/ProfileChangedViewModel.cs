/*
 * Backs the acknowledgement page after a profile change. Its single command slides left to the
 * SelectDigitalTraces page, using the shared navigation timing.
 */
namespace Dalrotia.PrivacyPal.UI.ViewModels
{
    using System.Windows.Input;

    using Dalrotia.PrivacyPal.Infractructure.Presentation.ViewModel;

    using Microsoft.Practices.Unity;

    public class ProfileChangedViewModel : ViewModel2
    {
        public ICommand GotItCommand
        {
            get
            {
                return this.GetCommand(
                    "GotItCommand",
                    () =>
                    {
                        // Resolved by name on each execution rather than kept in a field.
                        MainWindowViewModel mainVM = (MainWindowViewModel)this.Container.Resolve<object>("MainWindowViewModel");

                        mainVM.SetContentView(
                            "SelectDigitalTraces",
                            PanelAnimationInfo.Animation.Slide,
                            PanelAnimationInfo.Direction.Left,
                            0.25,
                            1d,
                            0.5);
                    });
            }
        }
    }
}
