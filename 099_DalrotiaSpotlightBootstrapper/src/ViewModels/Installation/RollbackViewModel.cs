/*
 * Screen that runs the rollback and shows its progress. On arrival it blocks navigation away and
 * subscribes to the rollback observable. Each progress value is set through the dispatcher, and
 * both an error and normal completion re-allow navigation and move to the canceled screen, with
 * errors logged first. The SerialDisposable holds the single subscription: assigning a new one or
 * clearing it disposes the previous one.
 */
using Dalrotia.Spotlight.Bootstrapper.Helper;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using Dalrotia.Spotlight.Bootstrapper.Reactive;
using Dalrotia.Spotlight.Bootstrapper.Reactive.Disposables;
using Dalrotia.Spotlight.Bootstrapper.Services.Navigation;
using Dalrotia.Spotlight.Bootstrapper.Services.Rollback;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.ViewModels.Installation
{
    [ExportEx(typeof(RollbackViewModel))]
    internal sealed class RollbackViewModel : ViewModelBase, INavigationAware, INavigationSource, INonClosable
    {
        private readonly IRollbackService _rollbackService;
        private readonly INavigationService _navigationService;
        private readonly ILogger _logger;

        private readonly IDispatcher _dispatcher;
        private int _progress;
        /// <summary>
        /// Assigning Disposable disposes the subscription it held before.
        /// </summary>
        private readonly SerialDisposable _progressSubscription = new SerialDisposable();

        public bool IsNavigatingAwayAllowed { get; private set; } = true;

        public RollbackViewModel(IRollbackService rollbackService, INavigationService navigationService, IDispatcher dispatcher, ILogger<RollbackViewModel> logger)
        {
            _rollbackService = rollbackService;
            _navigationService = navigationService;
            _dispatcher = dispatcher;
            _logger = logger;
        }

        public int Progress
        {
            get { return _progress; }
            set { SetProperty(ref _progress, value, nameof(Progress)); }
        }

        public void OnNavigatedTo(NavigationRequestedEventArgs args)
        {
            // Set before subscribing, so navigation stays blocked for the whole rollback.
            IsNavigatingAwayAllowed = false;

            _progressSubscription.Disposable =
                _rollbackService.RollbackAsync()
                    .Subscribe(
                        progress => _dispatcher.Invoke(() => Progress = (int) progress),
                        NavigateToCanceledScreen,
                        NavigateToCanceledScreen);
        }

        public void OnNavigatedFrom()
        {
            // Disposing the subscription stops progress callbacks once the screen has been left.
            _progressSubscription.Disposable = null;
        }

        private void NavigateToCanceledScreen(System.Exception ex)
        {
            _logger.Error(ex, "Error occurred during rollback.");
            NavigateToCanceledScreen();
        }

        private void NavigateToCanceledScreen()
        {
            // Navigation away is allowed again first, through the dispatcher, and only then is the
            // move to the canceled screen requested.
            _dispatcher.Invoke(() => IsNavigatingAwayAllowed = true);
            _navigationService.NavigateTo<InstallCanceledViewModel>();
        }
    }
}
