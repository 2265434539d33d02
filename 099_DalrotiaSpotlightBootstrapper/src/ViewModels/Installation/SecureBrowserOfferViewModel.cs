/*
 * Screen offering an optional secure browser before installation starts. Install and Skip each
 * record a choice in the install decision (default browser, plain install, or skipped), track the
 * click, start the installation flow and show the progress screen. Both commands share CanProceed,
 * which is cleared before starting and set again only if starting or navigating throws, so both
 * stay disabled after a successful start. Close asks the view for a confirmation dialog, and a Yes
 * answer exits with the Cancel code.
 */
using System;
using System.Windows.Forms;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper.SecureBrowser;
using Dalrotia.Spotlight.Bootstrapper.Engine.Tracking;
using Dalrotia.Spotlight.Bootstrapper.Flows;
using Dalrotia.Spotlight.Bootstrapper.Helper;
using Dalrotia.Spotlight.Bootstrapper.Helper.Dialog;
using Dalrotia.Spotlight.Bootstrapper.Services.Navigation;

namespace Dalrotia.Spotlight.Bootstrapper.ViewModels.Installation
{
    [DryIocAttributes.ExportEx]
    internal sealed class SecureBrowserOfferViewModel : ViewModelBase, IDialogResultAware, INavigationSource, IClosable
    {
        private readonly IInstallDecision _installDecision;
        private readonly IInstallationFlow _installationFlow;
        private readonly INavigationService _navigationService;
        private readonly IMainWindowHelper _mainWindowHelper;
        private readonly IEventTracker _eventTracker;

        /// <summary>
        /// On by default, so installing without touching the toggle chooses
        /// InstallSecureBrowserAsDefault.
        /// </summary>
        private bool _makeDefaultBrowser = true;
        private bool _canProceed = true;

        public SecureBrowserOfferViewModel(IInstallDecision installDecision, IInstallationFlow installationFlow,
            INavigationService navigationService, IMainWindowHelper mainWindowHelper, IEventTracker eventTracker)
        {
            _installDecision = installDecision;
            _installationFlow = installationFlow;
            _navigationService = navigationService;
            _eventTracker = eventTracker;
            _mainWindowHelper = mainWindowHelper;
            // The lambdas read CanProceed on every evaluation, so RaiseCanExecuteChanged makes the
            // buttons pick up the current value.
            InstallSecureBrowserCommand = new RelayCommand(InstallSecureBrowser, () => CanProceed);
            SkipSecureBrowserCommand = new RelayCommand(SkipSecureBrowser, () => CanProceed);
        }

        public RelayCommand InstallSecureBrowserCommand { get; }

        public RelayCommand SkipSecureBrowserCommand { get; }

        public event EventHandler<ShowDialogRequestedEventArgs> ShowDialogRequested;

        public bool IsNavigatingAwayAllowed => true;

        public void Close()
        {
            ShowDialogRequested?.Invoke(this, new ShowDialogRequestedEventArgs());
        }

        public void InterpretDialogResult(DialogResult result)
        {
            // Any other answer leaves the screen as it is.
            if (result == DialogResult.Yes)
            {
                _mainWindowHelper.Close(ExitCode.Cancel);
            }
        }

        public bool MakeDefaultBrowser
        {
            get { return _makeDefaultBrowser; }
            set
            {
                // The toggle is tracked before the value is stored, and on every assignment,
                // including one that repeats the current value.
                _eventTracker.ToggleButtonClick("make secure browser default",
                    value ? ToggleButtonState.On : ToggleButtonState.Off);
                SetProperty(ref _makeDefaultBrowser, value);
            }
        }

        private bool CanProceed
        {
            get { return _canProceed; }
            set
            {
                _canProceed = value;
                // Both commands are refreshed together so the two buttons enable and disable as a
                // pair.
                InstallSecureBrowserCommand?.RaiseCanExecuteChanged();
                SkipSecureBrowserCommand?.RaiseCanExecuteChanged();
            }
        }

        private void InstallSecureBrowser()
        {
            // For example, the toggle on gives InstallSecureBrowserAsDefault and off gives
            // InstallSecureBrowser.
            _installDecision.Set(MakeDefaultBrowser ? InstallBehavior.InstallSecureBrowserAsDefault : InstallBehavior.InstallSecureBrowser);
            _eventTracker.ButtonClick("InstallSecureBrowser");
            Install();
        }

        private void SkipSecureBrowser()
        {
            _installDecision.Set(InstallBehavior.SkipSecureBrowser);
            _eventTracker.ButtonClick("SkipSecureBrowser");
            Install();
        }

        private void Install()
        {
            try
            {
                // Both buttons are disabled before the flow starts, so a second click cannot start
                // another installation.
                CanProceed = false;
                _installationFlow.Start();
                _navigationService.NavigateTo<InstallProgressBigViewModel>();
            }
            catch
            {
                // Any exception is caught without being logged or rethrown; the buttons are
                // enabled again so the user can try once more.
                CanProceed = true;
            }
        }
    }
}
