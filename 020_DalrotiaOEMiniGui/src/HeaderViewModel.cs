/*
 * Passes an inactive-services view model's slide-out command through to a header view, reading and
 * writing it directly on the shared instance given to the constructor.
 */
namespace Dalrotia.OE.MiniGui
{
    using System.Windows.Input;

    using Dalrotia.OE.WinCore.Interface;

    public class HeaderViewModel : PropertyChangedNotifier
    {
        private InactiveServicesViewModel inactiveServicesViewModel;

        public HeaderViewModel(InactiveServicesViewModel inactiveServicesViewModel)
        {
            this.inactiveServicesViewModel = inactiveServicesViewModel;
        }

        public ICommand SlideOutCommand
        {
            get { return this.inactiveServicesViewModel.SlideOutCommand; }
            set { this.inactiveServicesViewModel.SlideOutCommand = value; }
        }
    }
}
