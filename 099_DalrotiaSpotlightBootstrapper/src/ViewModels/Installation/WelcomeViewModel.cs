/*
 * First installer screen. Its Install command, guarded by the atomically switched _installing
 * flag, allows tracking, logs and tracks the click and sets the antivirus decision to Auto. It
 * then goes to the secure-browser offer if that offer is enabled, otherwise to the antivirus offer
 * if the decision says one is required, and otherwise starts the installation flow and goes
 * straight to the progress screen. Close asks the view for a confirmation dialog, and a Yes answer
 * cancels the flow and exits with the Cancel code. The subtitle is chosen by bundle type.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper.SecureBrowser;
using Dalrotia.Spotlight.Bootstrapper.Engine.Tracking;
using Dalrotia.Spotlight.Bootstrapper.Flows;
using Dalrotia.Spotlight.Bootstrapper.Helper;
using Dalrotia.Spotlight.Bootstrapper.Helper.Dialog;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using Dalrotia.Spotlight.Bootstrapper.Services.Navigation;
using Dalrotia.Spotlight.Bootstrapper.Translation;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.ViewModels.Installation
{
    [ExportEx(typeof(WelcomeViewModel))]
    internal sealed class WelcomeViewModel : ViewModelBase, IDialogResultAware, IClosable
    {
        private readonly IAntivirusInstallDecision _antivirusInstallDecision;
        private readonly IInstallationFlow _installationFlow;
        private readonly INavigationService _navigationService;
        private readonly IMainWindowHelper _mainWindowHelper;
        private readonly IEventTracker _eventTracker;
        private readonly IBundleDetails _bundleDetails;
        private readonly ITranslationManager _translationManager;
        private readonly ISecureBrowserOffer _secureBrowserOffer;
        private readonly ILogger _logger;

        /// <summary>
        /// Changes from 0 to 1 when Install is accepted and goes back to 0 only if Install throws.
        /// </summary>
        private int _installing;

        public WelcomeViewModel(IAntivirusInstallDecision antivirusInstallDecision,
            IInstallationFlow installationFlow, INavigationService navigationService, IMainWindowHelper mainWindowHelper,
            IEventTracker eventTracker, IBundleDetails bundleDetails, ITranslationManager translationManager, ILogger<WelcomeViewModel> logger, ISecureBrowserOffer secureBrowserOffer)
        {
            _antivirusInstallDecision = antivirusInstallDecision;
            _installationFlow = installationFlow;
            _navigationService = navigationService;
            _mainWindowHelper = mainWindowHelper;
            _eventTracker = eventTracker;
            _bundleDetails = bundleDetails;
            _translationManager = translationManager;
            _secureBrowserOffer = secureBrowserOffer;
            _logger = logger;
            // Executable while _installing is 0.
            InstallCommand = new RelayCommand(Install, CanInstall);
        }

        public RelayCommand InstallCommand { get; }

        public void InterpretDialogResult(DialogResult result)
        {
            if (result == DialogResult.Yes)
            {
                // The flow is cancelled before the window closes.
                _installationFlow.Cancel();
                _mainWindowHelper.Close(Helper.ExitCode.Cancel);
            }
        }

        public event EventHandler<ShowDialogRequestedEventArgs> ShowDialogRequested;

        public string SubTitleText
        {
            get
            {
                switch (_bundleDetails.BundleType)
                {
                    case BundleType.SystemSpeedUp: return _translationManager.Translate("WelcomePageSpeedupSubTitle");
                    case BundleType.SoftwareUpdater: return _translationManager.Translate("WelcomePageSoftwareUpdaterSubTitle");
                    case BundleType.VPN: return _translationManager.Translate("WelcomePageVpnSubTitle");
                    // Bundle types without a dedicated subtitle show an empty string.
                    default: return string.Empty;
                }
            }
        }
        
        public void Close()
        {
            ShowDialogRequested?.Invoke(this, new ShowDialogRequestedEventArgs());
        }

        private void Install(object parameter)
        {
            // Atomic switch from 0 to 1. The flag stays 1 on every path that does not throw,
            // including the two offer branches, so any later click returns here.
            if (Interlocked.CompareExchange(ref _installing, 1, 0) != 0) return;

            try
            {
                // Tracking is switched on before the Install click is recorded.
                _eventTracker.AllowTracking();
                _logger.Info("User started the installation");
                _eventTracker.ButtonClick("Install");
                // Auto is set before branching, so the offer screens and the flow start from
                // this decision.
                _antivirusInstallDecision.Set(AntivirusInstallBehavior.Auto);
               
                // The secure-browser offer is checked first, so when it is enabled this method
                // does not consult the antivirus requirement.
                if (_secureBrowserOffer.IsEnabled)
                {
                    _navigationService.NavigateTo<SecureBrowserOfferViewModel>();
                }
                else if (_antivirusInstallDecision.IsRequired)
                {
                    _navigationService.NavigateTo<AvOfferViewModel>();
                }
                else
                {
                    // Only this branch refreshes the command state; in the offer branches the flag
                    // is already 1 but the button is not re-queried here.
                    InstallCommand.RaiseCanExecuteChanged();
                    _installationFlow.Start();
                    _navigationService.NavigateTo<InstallProgressBigViewModel>();
                }
            }
            catch
            {
                // Any exception resets the flag and re-enables the button so the user can click
                // again; the exception is neither logged nor rethrown.
                Interlocked.Exchange(ref _installing, 0);
                InstallCommand.RaiseCanExecuteChanged();
            }
        }

        private bool CanInstall(object parameter)
        {
            return _installing == 0;
        }
    }
}
