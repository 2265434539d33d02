/*
 * Shows progress for a repair or migration run. The constructor subscribes to the ProgressChanged
 * and Finished events of both services and sends every handler through the dispatcher into
 * UpdateProgress or HandleEngineOperationFinished. OnNavigatedTo records where the run came from
 * and resets the bar to 0 and the taskbar to Normal. When the run finishes, its result, that
 * source and the restart flag together pick the next page, and then the bar is set to 100.
 */
namespace Dalrotia.Spotlight.Bootstrapper.ViewModels.Repair
{
    using System;
    using Dalrotia.Spotlight.Bootstrapper.Engine;
    using Dalrotia.Spotlight.Bootstrapper.Helper;
    using Dalrotia.Spotlight.Bootstrapper.Services.AvirastMigration;
    using Dalrotia.Spotlight.Bootstrapper.Services.Navigation;
    using Dalrotia.Spotlight.Bootstrapper.Services.Repair;
    using Dalrotia.Spotlight.Bootstrapper.Translation;
    using Dalrotia.Spotlight.Bootstrapper.ViewModels.Uninstallation;
    using DryIocAttributes;
    using Microsoft.Windows.Shell;

    [ExportEx(typeof(RepairProgressViewModel))]
    internal class RepairProgressViewModel : ViewModelBase, INonClosable, INavigationAware, INavigationSource
    {
        private readonly ITranslationManager _translationManager;
        private readonly IMainWindowHelper _mainWindowHelper;
        private readonly INavigationService _navigationService;
        /// <summary>
        /// Set only in OnNavigatedTo; it decides which done page or error page follows.
        /// </summary>
        private RepairSource _repairSource;
        /// <summary>
        /// HandleError sets this to Error before the final UpdateProgress(100), so a failed run
        /// leaves the taskbar full and in the error state.
        /// </summary>
        private TaskbarItemProgressState _taskbarItemProgressState = TaskbarItemProgressState.Normal;

        public RepairProgressViewModel(
            ITranslationManager translationManager,
            IDispatcher dispatcher,
            IMainWindowHelper mainWindowHelper,
            INavigationService navigationService,
            IRepairService repairService,
            IAvirastMigrationService avirastMigrationService)
        {
            this._translationManager = translationManager;
            this._mainWindowHelper = mainWindowHelper;
            this._navigationService = navigationService;
            // Both services feed the same handlers, so whichever of repair or migration is running
            // drives this one page.
            repairService.ProgressChanged += (sender, args) =>
                dispatcher.Invoke(() => this.UpdateProgress(args.Progress));
            repairService.Finished += (sender, args) =>
                dispatcher.Invoke(() => this.HandleEngineOperationFinished(args));
            avirastMigrationService.ProgressChanged += (sender, args) =>
                dispatcher.Invoke(() => this.UpdateProgress(args.Progress));
            avirastMigrationService.Finished += (sender, args) =>
                dispatcher.Invoke(() => this.HandleEngineOperationFinished(args));
        }

        public int Progress { get; private set; }

        /// <summary>
        /// Recomputed on every read; for example, Progress 42 formats the RepairProgressStatus text
        /// with 42. UpdateProgress raises its change together with Progress.
        /// </summary>
        public string ProgressText => this._translationManager.TranslateFormat("RepairProgressStatus", this.Progress);

        public bool IsNavigatingAwayAllowed => true;

        public void OnNavigatedTo(NavigationRequestedEventArgs args)
        {
            // A null args, missing extra data or a value that isn't a RepairSource all fall back
            // to Normal.
            this._repairSource = (args?.ExtraData as RepairSource?) ?? RepairSource.Normal;
            // Restores Normal in case HandleError set Error during an earlier run on this
            // instance.
            this._taskbarItemProgressState = TaskbarItemProgressState.Normal;

            this.UpdateProgress(0);
        }

        public void OnNavigatedFrom()
        {
        }

        private void UpdateProgress(int progress)
        {
            this.Progress = progress;
            this.RaisePropertyChanged(nameof(this.Progress));
            this.RaisePropertyChanged(nameof(this.ProgressText));
            // Sends the current state and percentage to the taskbar.
            this._mainWindowHelper.SetTaskbarState(this._taskbarItemProgressState, this.Progress);
        }

        private void HandleEngineOperationFinished(EngineOperationFinishedEventArgs args)
        {
            if (args.EngineOperationResult == EngineOperationResult.Success)
            {
                this.HandleSuccess(args);
            }
            else
            {
                this.HandleError(args);
            }

            // Runs after navigation has been requested, so in the failure case the Error state is
            // already set when the taskbar is updated.
            this.UpdateProgress(100);
        }

        private void HandleSuccess(EngineOperationFinishedEventArgs e)
        {
            if (this._repairSource == RepairSource.Uninstallation)
            {
                this._navigationService.NavigateTo<UninstallationRepairDoneViewModel>();
            }
            else
            {
                // For a Normal source, RestartRequired true selects the Restart view state and
                // false selects the Success view state.
                this._navigationService.NavigateTo<RepairDoneViewModel>(e.RestartRequired ? RepairDoneViewModel.ViewState.Restart : RepairDoneViewModel.ViewState.Success);
            }
        }

        private void HandleError(EngineOperationFinishedEventArgs e)
        {
            this._taskbarItemProgressState = TaskbarItemProgressState.Error;

            switch (this._repairSource)
            {
                case RepairSource.Normal:
                    // A failure that needs a restart goes to the restart page instead of the error
                    // page.
                    if (e.RestartRequired)
                    {
                        this._navigationService.NavigateTo<RepairRestartRequiredViewModel>();
                    }
                    else
                    {
                        this._navigationService.NavigateTo<RepairErrorViewModel>(e.EngineOperationResult);
                    }

                    break;
                case RepairSource.Uninstallation:
                    // From uninstallation, a failure that needs a restart goes to the same done
                    // page as a success.
                    if (e.RestartRequired)
                    {
                        this._navigationService.NavigateTo<UninstallationRepairDoneViewModel>();
                    }
                    else
                    {
                        this._navigationService.NavigateTo<UninstallationRepairErrorViewModel>();
                    }

                    break;
                // Any other RepairSource value is handled as a Normal failure, without the restart
                // check.
                default:
                    this._navigationService.NavigateTo<RepairErrorViewModel>(e.EngineOperationResult);
                    break;
            }
        }
    }
}
