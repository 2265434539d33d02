/*
 * Turns install service events into progress updates and the final navigation. The constructor
 * subscribes to ProgressChanged and Finished and runs each handler through the dispatcher, so
 * Progress and the taskbar are updated there. Progress updates keep the taskbar in the Normal
 * state. Finished picks the next screen from the operation result, the restart flag and the
 * verification result.
 */
using Dalrotia.Spotlight.Bootstrapper.Core;
using Dalrotia.Spotlight.Bootstrapper.Engine;
using Dalrotia.Spotlight.Bootstrapper.Engine.Verification;
using Dalrotia.Spotlight.Bootstrapper.Helper;
using Dalrotia.Spotlight.Bootstrapper.Services.Installation;
using Dalrotia.Spotlight.Bootstrapper.Services.Navigation;
using DryIocAttributes;
using Microsoft.Windows.Shell;
using System.Diagnostics.CodeAnalysis;

namespace Dalrotia.Spotlight.Bootstrapper.ViewModels.Installation
{
    [ExportEx(typeof(IInstallProgressModel))]
    internal class InstallProgressModel : BindableBase, IInstallProgressModel
    {
        private readonly IMainWindowHelper _mainWindowHelper;
        private readonly INavigationService _navigationService;
        private readonly ISpotlightOpener _spotlightOpener;
        private int _progress;
        /// <summary>
        /// Never reassigned; UpdateProgress always reports this Normal state, while
        /// HandleDeployFinished passes Paused or Error explicitly.
        /// </summary>
        private readonly TaskbarItemProgressState _taskbarItemProgressState = TaskbarItemProgressState.Normal;

        public InstallProgressModel(
            IInstallService installService,
            IMainWindowHelper mainWindowHelper,
            INavigationService navigationService,
            ISpotlightOpener spotlightOpener,
            IDispatcher dispatcher)
        {
            _mainWindowHelper = mainWindowHelper;
            _navigationService = navigationService;
            _spotlightOpener = spotlightOpener;

            installService.ProgressChanged += (_, args) =>
            {
                dispatcher.Invoke(() =>
                {
                    UpdateProgress(args.Progress);
                });
            };

            installService.Finished += (_, args) =>
            {
                dispatcher.Invoke(() =>
                {
                    HandleDeployFinished(args);
                });
            };
        }

        public int Progress
        {
            get => _progress;
            private set => SetProperty(ref _progress, value);
        }

        private void UpdateProgress(int progress)
        {
            Progress = progress;
            // Progress is read back after being set, so the taskbar shows the same value as the
            // bound property.
            _mainWindowHelper.SetTaskbarState(_taskbarItemProgressState, Progress);
        }

        [SuppressMessage("ReSharper", "ConvertIfStatementToSwitchStatement")]
        private void HandleDeployFinished(EngineOperationFinishedEventArgs e)
        {
            // The order of checks matters. A needed restart is tested first, so Success with
            // RestartRequired true goes to the restart view and not to the launch path.
            // SuccessPendingComponent with RestartRequired false matches none of the earlier
            // branches and reaches the last one. Any Failed result other than NotEnoughFreeSpace
            // ends there too.
            if ((e.EngineOperationResult == EngineOperationResult.Success ||
                 e.EngineOperationResult == EngineOperationResult.SuccessPendingComponent) &&
                e.RestartRequired)
            {
                _mainWindowHelper.SetTaskbarState(TaskbarItemProgressState.Paused, Progress);
                _navigationService.NavigateTo<RestartViewModel>();
            }
            else if (e.EngineOperationResult == EngineOperationResult.Success)
            {
                _mainWindowHelper.SetTaskbarState(TaskbarItemProgressState.Normal, 100);
                // The window is not closed here: the close with ExitCode.Success is in the
                // callback handed to the opener. Only the taskbar is set to 100; the Progress
                // property keeps its last value.
                _spotlightOpener.LaunchUiWithAfterInstallPageAsync(() => _mainWindowHelper.Close(ExitCode.Success));
            }
            else if (e.EngineOperationResult == EngineOperationResult.Failed &&
                     e.VerificationResult == VerificationResult.NotEnoughFreeSpace)
            {
                _mainWindowHelper.SetTaskbarState(TaskbarItemProgressState.Error, 100);
                _navigationService.NavigateTo<NotEnoughFreeSpaceViewModel>();
            }
            else
            {
                _mainWindowHelper.SetTaskbarState(TaskbarItemProgressState.Error, 100);
                // The verification result travels as navigation data and is read back by
                // ErrorViewModel.OnNavigatedTo.
                _navigationService.NavigateTo<ErrorViewModel>(e.VerificationResult);
            }
        }
    }
}
