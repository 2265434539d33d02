/*
 * The final page after uninstalling, from which the user cannot navigate away. Two commands, each
 * built on first use, record a button click and close the main window. Restart closes with
 * ExitCode.RestartInitiatedNoResume. Restart later goes through Close, which exits with
 * ExitCode.Success.
 */
using System.Windows.Input;
using Dalrotia.Spotlight.Bootstrapper.Engine.Tracking;
using Dalrotia.Spotlight.Bootstrapper.Helper;
using Dalrotia.Spotlight.Bootstrapper.Services.Navigation;
using DryIocAttributes;


namespace Dalrotia.Spotlight.Bootstrapper.ViewModels.Uninstallation
{
    [ExportEx(typeof(UninstallDoneViewModel))]
    public class UninstallDoneViewModel : ViewModelBase, INavigationSource
    {
        private readonly IMainWindowHelper _mainWindowHelper;
        private readonly IEventTracker _eventTracker;

        private ICommand _restartCommand;
        private ICommand _restartLaterCommand;

        public UninstallDoneViewModel(IMainWindowHelper mainWindowHelper, IEventTracker eventTracker)
        {
            _mainWindowHelper = mainWindowHelper;
            _eventTracker = eventTracker;
        }

        /// <summary>
        /// Always false, so the navigation service is told this page cannot be left.
        /// </summary>
        public bool IsNavigatingAwayAllowed => false;

        /// <summary>
        /// The RelayCommand is created on first access and then reused, and its argument is
        /// ignored.
        /// </summary>
        public ICommand RestartCommand => _restartCommand ??
                                          (_restartCommand = new RelayCommand(args => Restart()));

        public ICommand RestartLaterCommand => _restartLaterCommand ??
                                               (_restartLaterCommand = new RelayCommand(args => RestartLater()));

        public void Close()
        {
            _mainWindowHelper.Close(ExitCode.Success);
        }

        private void Restart()
        {
            _eventTracker.ButtonClick("UninstallRestart");
            _mainWindowHelper.Close(ExitCode.RestartInitiatedNoResume);
        }

        private void RestartLater()
        {
            _eventTracker.ButtonClick("UninstallRestartLater");
            // Reuses Close so that restarting later and closing share the same Success exit code.
            Close();
        }
    }
}
