/*
 * The page shown when a repair started from uninstallation has failed. Its two commands share one
 * MutuallyExclusiveCommandPool, whose lock is released in OnNavigatedFrom. Retry records the
 * click, restarts the repair service and navigates to RepairProgressViewModel, passing
 * RepairSource.Uninstallation. Close records the click and closes the main window with
 * ExitCode.Failure. Entering the page does nothing.
 */
using System.Windows.Input;
using Dalrotia.Spotlight.Bootstrapper.Engine.Tracking;
using Dalrotia.Spotlight.Bootstrapper.Helper;
using Dalrotia.Spotlight.Bootstrapper.Services.Navigation;
using Dalrotia.Spotlight.Bootstrapper.Services.Repair;
using Dalrotia.Spotlight.Bootstrapper.ViewModels.Repair;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.ViewModels.Uninstallation
{
    [ExportEx(typeof(UninstallationRepairErrorViewModel))]
    internal class UninstallationRepairErrorViewModel : ViewModelBase, INavigationAware
    {
        private readonly IEventTracker _eventTracker;
        private readonly IMainWindowHelper _mainWindowHelper;
        private readonly IRepairService _repairService;
        private readonly INavigationService _navigation;
        private readonly MutuallyExclusiveCommandPool _commandPool = new MutuallyExclusiveCommandPool();

        public UninstallationRepairErrorViewModel(IEventTracker eventTracker, IMainWindowHelper mainWindowHelper, 
            IRepairService repairService, INavigationService navigation)
        {
            _eventTracker = eventTracker;
            _mainWindowHelper = mainWindowHelper;
            _repairService = repairService;
            _navigation = navigation;

            RetryCommand = _commandPool.CreateCommand(Retry);
            // Both commands come from the same pool, so they share one lock.
            CloseCommand = _commandPool.CreateCommand(Close);
        }

        public bool IsNavigatingAwayAllowed => true;

        public ICommand RetryCommand { get; }

        public ICommand CloseCommand { get; }

        public void Close()
        {
            _eventTracker.ButtonClick(nameof(Close));

            // Exits with Failure, unlike the success page, because the repair did not complete.
            _mainWindowHelper.Close(ExitCode.Failure);
        }

        public void OnNavigatedTo(NavigationRequestedEventArgs args)
        {
        }

        public void OnNavigatedFrom()
        {
            _commandPool.ReleaseMutuallyExclusiveLock();
        }

        private void Retry()
        {
            _eventTracker.ButtonClick(nameof(Retry));

            // Not awaited, so navigation follows as soon as the repair has been started.
            _repairService.StartAsync();

            // The RepairSource.Uninstallation argument is passed to the repair progress page.
            _navigation.NavigateTo<RepairProgressViewModel>(RepairSource.Uninstallation);
        }
    }
}
