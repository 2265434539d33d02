/*
 * Restart-required page that offers restarting now, which closes the window with
 * RestartInitiatedNoResume, or later, which only minimizes it; both buttons record a click first.
 * Navigating away from this page is refused.
 */
namespace Dalrotia.Spotlight.Bootstrapper.ViewModels.Repair
{
    using System.Windows;
    using System.Windows.Input;
    using Dalrotia.Spotlight.Bootstrapper.Engine.Tracking;
    using Dalrotia.Spotlight.Bootstrapper.Helper;
    using Dalrotia.Spotlight.Bootstrapper.Services.Navigation;
    using DryIocAttributes;

    [ExportEx(typeof(RepairRestartRequiredViewModel))]
    public class RepairRestartRequiredViewModel : ViewModelBase, INavigationSource, IClosable
    {
        private readonly IMainWindowHelper _mainWindowHelper;
        private readonly IEventTracker _eventTracker;

        private ICommand _restartCommand;
        private ICommand _restartLaterCommand;

        public RepairRestartRequiredViewModel(IMainWindowHelper mainWindowHelper, IEventTracker eventTracker)
        {
            this._mainWindowHelper = mainWindowHelper;
            this._eventTracker = eventTracker;
        }

        /// <summary>
        /// Both commands ignore their parameter and have no can-execute check.
        /// </summary>
        public ICommand RestartCommand => this._restartCommand ?? (this._restartCommand = new RelayCommand(_ => this.Restart()));

        public ICommand RestartLaterCommand => this._restartLaterCommand ?? (this._restartLaterCommand = new RelayCommand(_ => this.RestartLater()));

        public bool IsNavigatingAwayAllowed => false;

        public void Close()
        {
            // Closing without choosing either button reports Failure.
            this._mainWindowHelper.Close(ExitCode.Failure);
        }

        private void Restart()
        {
            this._eventTracker.ButtonClick("RepairErrorRestart");
            this._mainWindowHelper.Close(ExitCode.RestartInitiatedNoResume);
        }

        private void RestartLater()
        {
            this._eventTracker.ButtonClick("RepairErrorRestartLater");
            // The window stays open on this page, because IsNavigatingAwayAllowed is false.
            this._mainWindowHelper.SetWindowState(WindowState.Minimized);
        }
    }
}
