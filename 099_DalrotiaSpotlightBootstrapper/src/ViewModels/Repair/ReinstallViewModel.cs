/*
 * Drives the reinstall page. Its Repair button either starts a repair or, when a migration feature
 * flag is on, starts a migration, and then moves the user to the progress page or the
 * restart-required page. A license token from the setup file name info, together with that flag,
 * decides which of the Open and Activate License buttons shows, and neither shows while migration
 * is on. Commands are created on first read and cached. The in-progress flag read by both Start
 * and CanStart stops a second click from starting a second run.
 */
namespace Dalrotia.Spotlight.Bootstrapper.ViewModels.Repair
{
    using System.Windows.Input;
    using Dalrotia.Common.Guards;
    using Dalrotia.Spotlight.Bootstrapper.Core;
    using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Migration.Avirast;
    using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
    using Dalrotia.Spotlight.Bootstrapper.Engine.Tracking;
    using Dalrotia.Spotlight.Bootstrapper.Helper;
    using Dalrotia.Spotlight.Bootstrapper.Logging;
    using Dalrotia.Spotlight.Bootstrapper.Services.AvirastMigration;
    using Dalrotia.Spotlight.Bootstrapper.Services.Navigation;
    using Dalrotia.Spotlight.Bootstrapper.Services.Repair;
    using DryIocAttributes;

    [ExportEx(typeof(ReinstallViewModel))]
    public class ReinstallViewModel : ViewModelBase
    {
        private readonly IRepairService _repairService;
        private readonly IAvirastMigrationService _avirastMigrationService;
        private readonly INavigationService _navigationService;
        private readonly IMainWindowHelper _mainWindowHelper;
        private readonly IEventTracker _eventTracker;
        private readonly ISpotlightOpener _spotlightOpener;

        private readonly ILogger _logger;
        private readonly IAvirastInstallationState _avirastInstallationState;

        private readonly bool _shouldMigrateToAvirast;
        /// <summary>
        /// Null when the setup file name info is missing or has no token; both visibility
        /// properties treat null and empty the same way.
        /// </summary>
        private readonly string _licenseToken;

        private RelayCommand _repairCommand;
        private ICommand _cancelCommand;
        private ICommand _openDalrotiaCommand;
        private ICommand _activateLicenseCommand;
        private bool _isInProgress;

        public ReinstallViewModel(
            IRepairService repairService,
            IAvirastMigrationService avirastMigrationService,
            ISetupFileNameInfoProvider setupFileNameInfoProvider,
            INavigationService navigationService,
            IMainWindowHelper mainWindowHelper,
            IEventTracker eventTracker,
            ILogger<ReinstallViewModel> logger,
            ISpotlightOpener spotlightOpener,
            IFeature feature,
            IAvirastInstallationState avirastInstallationState)
        {
            this._repairService = repairService;
            this._avirastMigrationService = avirastMigrationService;
            // The null-conditional read leaves the token null instead of throwing when no file
            // name info is available.
            this._licenseToken = setupFileNameInfoProvider.SetupFileNameInfo?.Token;
            this._navigationService = navigationService;
            this._mainWindowHelper = mainWindowHelper;
            this._eventTracker = eventTracker;
            this._logger = logger;
            this._spotlightOpener = spotlightOpener;
            this._avirastInstallationState = avirastInstallationState;

            // Read once with a default of false, so a flag change after this page is built doesn't
            // switch it between repair and migration.
            this._shouldMigrateToAvirast = feature.IsEnabled("DalrotiaClientMigration", false);
        }

        /// <summary>
        /// Held as RelayCommand rather than ICommand so Start can call RaiseCanExecuteChanged on
        /// it.
        /// </summary>
        public ICommand RepairCommand => this._repairCommand
                                          ?? (this._repairCommand = new RelayCommand(this.Start, this.CanStart));

        public ICommand CancelCommand => this._cancelCommand
                                         ?? (this._cancelCommand = new RelayCommand(this.Cancel));

        public ICommand OpenDalrotiaCommand => this._openDalrotiaCommand
                                            ?? (this._openDalrotiaCommand = new RelayCommand(this.OpenDalrotia));

        public ICommand ActivateLicenseCommand => this._activateLicenseCommand
                                                  ?? (this._activateLicenseCommand = new RelayCommand(this.ActivateLicense));

        /// <summary>
        /// With migration off, exactly one of these two is true: a null token shows Open, and a
        /// token such as abc shows Activate License. With migration on, both are false.
        /// </summary>
        public bool IsOpenVisible => string.IsNullOrEmpty(this._licenseToken) && !this._shouldMigrateToAvirast;

        public bool IsActivateLicenseVisible => !string.IsNullOrEmpty(this._licenseToken) && !this._shouldMigrateToAvirast;

        private void Start(object obj)
        {
            // Catches a second invocation that arrives before the UI has re-queried CanStart.
            if (this._isInProgress)
            {
                return;
            }

            this._isInProgress = true;
            try
            {
                // Tells bound controls that CanStart now returns false, which disables the button.
                this._repairCommand.RaiseCanExecuteChanged();

                if (this._shouldMigrateToAvirast)
                {
                    this.StartAvirastMigration();
                }
                else
                {
                    this.StartRepair();
                }
            }
            catch
            {
                // Only an exception thrown while starting reaches here, and it is swallowed rather
                // than rethrown. Clearing the flag re-enables the button for a retry; after a
                // normal start the flag stays set for the life of this instance.
                this._isInProgress = false;
                this._repairCommand.RaiseCanExecuteChanged();
            }
        }

        private void StartRepair()
        {
            this._logger.Info("User has started the repair");
            this._eventTracker.ButtonClick("Repair");
            // The returned task isn't awaited; progress and completion reach
            // RepairProgressViewModel through the service events it subscribes to.
            this._repairService.StartAsync();
            // No extra data is passed, so the progress page falls back to RepairSource.Normal.
            this._navigationService.NavigateTo<RepairProgressViewModel>();
        }

        private void StartAvirastMigration()
        {
            this._logger.Info("User has started the migration");
            this._eventTracker.ButtonClick("Migration");

            // A pending reboot sends the user straight to the restart page, and the migration is
            // not started at all.
            if (this._avirastInstallationState.IsRebootPending)
            {
                this._navigationService.NavigateTo<RepairRestartRequiredViewModel>();
            }
            else
            {
                // Navigates before starting, which is the reverse of the order in StartRepair. The
                // progress page resets its bar to 0 when it is navigated to.
                this._navigationService.NavigateTo<RepairProgressViewModel>();
                this._avirastMigrationService.StartAsync();
            }
        }

        private bool CanStart(object obj)
        {
            return !this._isInProgress;
        }

        private void Cancel(object parameter)
        {
            this._eventTracker.ButtonClick("Cancel");
            // Leaves with the Cancel exit code.
            this._mainWindowHelper.Close(ExitCode.Cancel);
        }

        private void OpenDalrotia(object parameter)
        {
            this._logger.Info("User has clicked Open Spotlight button");

            this._eventTracker.ButtonClick("Open");

            // The callback closes the window with Success; when it runs is decided by
            // LaunchUiAsync.
            this._spotlightOpener.LaunchUiAsync(() => { this._mainWindowHelper.Close(ExitCode.Success); });
        }

        private void ActivateLicense(object parameter)
        {
            this._logger.Info("User has clicked Activate License button");
            this._eventTracker.ButtonClick("ActivateLicense");

            // The token becomes a command-line argument, so a token abc123 is passed as
            // /CustomLoginToken=abc123. This button shows only when the token is non-empty.
            this._spotlightOpener.LaunchUiAsync($"/CustomLoginToken={this._licenseToken}", () => { this._mainWindowHelper.Close(ExitCode.Success); });
        }
    }
}
