/*
 * The page shown when a repair started from uninstallation has finished, offering Close or
 * Uninstall. Both commands come from one MutuallyExclusiveCommandPool built in the constructor.
 * The pool's lock is released in OnNavigatedFrom when the page is left. Arriving at the page
 * resets the overall progress. Uninstall records the click, starts the uninstall service and moves
 * to UninstallProgressViewModel. Close records the click and closes the main window with
 * ExitCode.Success.
 */
using System.Windows.Input;
using Dalrotia.Spotlight.Bootstrapper.Engine.Monitoring;
using Dalrotia.Spotlight.Bootstrapper.Engine.Tracking;
using Dalrotia.Spotlight.Bootstrapper.Helper;
using Dalrotia.Spotlight.Bootstrapper.Services.Navigation;
using Dalrotia.Spotlight.Bootstrapper.Services.Uninstallation;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.ViewModels.Uninstallation
{
    [ExportEx(typeof(UninstallationRepairDoneViewModel))]
    public class UninstallationRepairDoneViewModel : ViewModelBase, INavigationAware
    {
        private readonly IEventTracker _eventTracker;
        private readonly IUninstallService _uninstallService;
        private readonly INavigationService _navigationService;
        private readonly IMainWindowHelper _mainWindowHelper;
        private readonly IOverallProgress _overallProgress;
        private readonly MutuallyExclusiveCommandPool _commandPool = new MutuallyExclusiveCommandPool();

        public UninstallationRepairDoneViewModel(IEventTracker eventTracker, IUninstallService uninstallService, 
            INavigationService navigationService, IMainWindowHelper mainWindowHelper, IOverallProgress overallProgress)
        {
            _eventTracker = eventTracker;
            _uninstallService = uninstallService;
            _navigationService = navigationService;
            _mainWindowHelper = mainWindowHelper;
            _overallProgress = overallProgress;

            CloseCommand = _commandPool.CreateCommand(Close);
            // Created from the same pool as CloseCommand, so both are governed by one shared lock.
            UninstallCommand = _commandPool.CreateCommand(Uninstall);
        }

        public bool IsNavigatingAwayAllowed => true;

        public ICommand CloseCommand { get; }

        public ICommand UninstallCommand { get; }

        public void Close()
        {
            // The nameof expression makes the tracked button name "Close".
            _eventTracker.ButtonClick(nameof(Close));

            _mainWindowHelper.Close(ExitCode.Success);
        }

        public void OnNavigatedTo(NavigationRequestedEventArgs args)
        {
            // Clears progress left from the finished repair each time this page is entered.
            _overallProgress.Reset();
        }

        public void OnNavigatedFrom()
        {
            // Releases the pool's lock as the page is left.
            _commandPool.ReleaseMutuallyExclusiveLock();
        }

        private void Uninstall()
        {
            _eventTracker.ButtonClick(nameof(Uninstall));

            StartUninstallation();
        }

        private void StartUninstallation()
        {
            // StartAsync is not awaited, so navigation to the progress page happens as soon as the
            // call returns.
            _uninstallService.StartAsync();
            _navigationService.NavigateTo<UninstallProgressViewModel>();
        }
    }
}
