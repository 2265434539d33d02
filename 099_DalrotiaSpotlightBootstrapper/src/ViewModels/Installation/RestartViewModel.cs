/*
 * Final screen asking the user to restart once installation is done. Restart and Close both
 * complete the installation state when it has finished and then close the window: Restart exits
 * with RestartInitiated and Close with RestartRequired. Later only records the click and minimizes
 * the window, so the app keeps running. Navigating away from this screen is reported as not
 * allowed.
 */
using System.Windows;
using Dalrotia.Spotlight.Bootstrapper.Engine.Tracking;
using Dalrotia.Spotlight.Bootstrapper.Flows;
using Dalrotia.Spotlight.Bootstrapper.Helper;
using Dalrotia.Spotlight.Bootstrapper.Services.Navigation;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.ViewModels.Installation
{
    [ExportEx(typeof(RestartViewModel))]
    internal sealed class RestartViewModel : ViewModelBase, INavigationAware, INavigationSource, IClosable
    {
        private readonly IMainWindowHelper _mainWindowHelper;
        private readonly IEventTracker _eventTracker;
        private readonly IInstallationState _installationState;

        private RelayCommand _restartCommand;
        private RelayCommand _laterCommand;

        public RestartViewModel(IMainWindowHelper mainWindowHelper, IEventTracker eventTracker, IInstallationState installationState)
        {
            _mainWindowHelper = mainWindowHelper;
            _eventTracker = eventTracker;
            _installationState = installationState;
        }

        public RelayCommand RestartCommand => _restartCommand ?? (_restartCommand = new RelayCommand(Restart));

        public RelayCommand LaterCommand => _laterCommand ?? (_laterCommand = new RelayCommand(Later));
        public bool IsNavigatingAwayAllowed => false;

        public void OnNavigatedTo(NavigationRequestedEventArgs args)
        {
            _mainWindowHelper.SetWindowState(WindowState.Normal);
        }

        public void OnNavigatedFrom()
        {
        }

        public void Close()
        {
            // Same completion step as Restart, but the exit code is RestartRequired.
            CompleteInstallation();
            _mainWindowHelper.Close(ExitCode.RestartRequired);
        }

        private void Restart(object obj)
        {
            CompleteInstallation();
            // The click is tracked after completion and before the window closes.
            _eventTracker.ButtonClick("Restart");
            _mainWindowHelper.Close(ExitCode.RestartInitiated);
        }

        private void Later(object parameter)
        {
            _eventTracker.ButtonClick("RestartLater");
            // The window is minimized rather than closed, so the user can bring it back and choose
            // Restart.
            _mainWindowHelper.SetWindowState(WindowState.Minimized);
        }

        private void CompleteInstallation()
        {
            // Complete is called only when IsFinished is true; leaving before the installation has
            // finished exits without completing the state.
            if (_installationState.IsFinished)
            {
                _installationState.Complete();
            }
        }
    }
}
