/*
 * Offers an optional antivirus install before the main installation begins. Either button stores
 * the choice in the shared install decision, logs it and tracks the click. It then starts the
 * installation flow and moves to the big progress view. Closing the window does not exit directly:
 * it raises ShowDialogRequested, and a Yes answer to that dialog closes the main window with the
 * Cancel exit code.
 */
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Tracking;
using Dalrotia.Spotlight.Bootstrapper.Flows;
using Dalrotia.Spotlight.Bootstrapper.Helper;
using Dalrotia.Spotlight.Bootstrapper.Helper.Dialog;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using Dalrotia.Spotlight.Bootstrapper.Services.Navigation;
using DryIocAttributes;
using System;
using System.Windows.Forms;

namespace Dalrotia.Spotlight.Bootstrapper.ViewModels.Installation
{
    [ExportEx(typeof(AvOfferViewModel))]
    internal sealed class AvOfferViewModel : ViewModelBase, IDialogResultAware, INavigationSource, IClosable
    {
        private readonly IInstallationFlow _installationFlow;
        private readonly IAntivirusInstallDecision _avInstallDecision;
        private readonly IMainWindowHelper _mainWindowHelper;
        private readonly INavigationService _navigationService;
        private readonly IEventTracker _eventTracker;
        private readonly ILogger _logger;

        public event EventHandler<ShowDialogRequestedEventArgs>? ShowDialogRequested;

        public AvOfferViewModel(
            IInstallationFlow installationFlow,
            IAntivirusInstallDecision avInstallDecision,
            IMainWindowHelper mainWindowHelper,
            INavigationService navigationService,
            IEventTracker eventTracker,
            ILogger<AvOfferViewModel> logger)
        {
            _installationFlow = installationFlow;
            _avInstallDecision = avInstallDecision;
            _mainWindowHelper = mainWindowHelper;
            _navigationService = navigationService;
            _eventTracker = eventTracker;
            _logger = logger;

            // Both commands take the same path and differ only in the AntivirusInstallBehavior
            // they store before Install runs.
            InstallAntivirusCommand = new RelayCommand(InstallAntivirus);
            SkipAntivirusCommand = new RelayCommand(SkipAntivirus);
        }

        public bool IsNavigatingAwayAllowed => true;

        public RelayCommand InstallAntivirusCommand { get; }

        public RelayCommand SkipAntivirusCommand { get; }

        public void Close()
        {
            ShowDialogRequested?.Invoke(this, new ShowDialogRequestedEventArgs());
        }

        /// <summary>
        /// Any other result, such as No, leaves the offer view open with nothing changed.
        /// </summary>
        public void InterpretDialogResult(DialogResult result)
        {
            // Cancel
            if (result == DialogResult.Yes)
            {
                _mainWindowHelper.Close(ExitCode.Cancel);
            }
        }

        private void InstallAntivirus(object? parameter)
        {
            // The choice is stored first, before Install starts the flow.
            _avInstallDecision.Set(AntivirusInstallBehavior.Install);

            _logger.Info("User proceeded with Antivirus installation");
            _eventTracker.ButtonClick("InstallAntivirus");

            Install();
        }

        private void SkipAntivirus(object? parameter)
        {
            _avInstallDecision.Set(AntivirusInstallBehavior.Skip);

            _logger.Info("User proceeded without Antivirus installation");
            _eventTracker.ButtonClick("SkipAntivirus");

            Install();
        }

        private void Install()
        {
            // The commands raise CanExecuteChanged before the flow starts and again if anything
            // throws, so bound buttons re-query their state in both cases.
            try
            {
                InstallAntivirusCommand?.RaiseCanExecuteChanged();
                SkipAntivirusCommand?.RaiseCanExecuteChanged();

                // Navigation happens only after Start returns; if Start throws, NavigateTo is
                // skipped.
                _installationFlow.Start();
                _navigationService.NavigateTo<InstallProgressBigViewModel>();
            }
            catch
            {
                InstallAntivirusCommand?.RaiseCanExecuteChanged();
                SkipAntivirusCommand?.RaiseCanExecuteChanged();
            }
        }
    }
}
