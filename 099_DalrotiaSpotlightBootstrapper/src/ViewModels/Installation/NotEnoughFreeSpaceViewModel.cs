/*
 * Screen shown when the disk does not have enough free space. Each visit re-enables Retry, builds
 * the required-space text from the free-space verification info (3 GB when none applies) and
 * restores the window. Retry tells the installation state to retry and goes back to the progress
 * screen; the _installing flag is switched atomically so that only one retry is accepted per
 * visit. Close completes the installation state and exits with the NotEnoughFreeSpace code.
 */
using System.Linq;
using System.Windows;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Verifiers;
using Dalrotia.Spotlight.Bootstrapper.Engine.Verification;
using Dalrotia.Spotlight.Bootstrapper.Flows;
using Dalrotia.Spotlight.Bootstrapper.Helper;
using Dalrotia.Spotlight.Bootstrapper.Services.Navigation;
using Dalrotia.Spotlight.Bootstrapper.Translation;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.ViewModels.Installation
{
    [ExportEx]
    internal sealed class NotEnoughFreeSpaceViewModel : ViewModelBase, INavigationAware, INavigationSource, IClosable
    {
        /// <summary>
        /// Applies when no FreeSpaceVerificationInfo exists or its minimum is zero or below.
        /// </summary>
        private const double DefaultRequiredSpaceInGigabytes = 3;

        private readonly IMainWindowHelper _mainWindowHelper;
        private readonly ITranslationManager _translationManager;
        private readonly IVerificationInfoFactory _verificationInfoFactory;
        private readonly IInstallationState _installationState;
        private readonly INavigationService _navigationService;

        private RelayCommand _retryCommand;
        private string _requiredSpaceText;
        /// <summary>
        /// 0 means a retry is allowed and 1 means one has started; it is an int so that Interlocked
        /// can switch it.
        /// </summary>
        private int _installing;

        public NotEnoughFreeSpaceViewModel(IMainWindowHelper mainWindowHelper, ITranslationManager translationManager,
            IVerificationInfoFactory verificationInfoFactory, IInstallationState installationState, INavigationService navigationService)
        {
            _mainWindowHelper = mainWindowHelper;
            _translationManager = translationManager;
            _verificationInfoFactory = verificationInfoFactory;
            _installationState = installationState;
            _navigationService = navigationService;
        }

        public RelayCommand RetryCommand => _retryCommand ?? (_retryCommand = new RelayCommand(Retry, CanRetry));

        public bool IsNavigatingAwayAllowed => true;

        public string RequiredSpaceText
        {
            get { return _requiredSpaceText; }
            private set { SetProperty(ref _requiredSpaceText, value, nameof(RequiredSpaceText)); }
        }

        public void OnNavigatedTo(NavigationRequestedEventArgs args)
        {
            // Reset on every visit, so Retry works again when this screen is reached again with
            // the flag still at 1 from an earlier retry.
            _installing = 0;
            RetryCommand.RaiseCanExecuteChanged();
            // The number of gigabytes fills the format placeholder; with the default the argument
            // is 3.
            RequiredSpaceText = _translationManager.TranslateFormat("ErrorNoteRequiredSpace", GetMinFreeSpaceText());

            _mainWindowHelper.SetWindowState(WindowState.Normal);
        }

        public void OnNavigatedFrom()
        {
        }

        public void Close()
        {
            _installationState.Complete();
            _mainWindowHelper.Close(ExitCode.NotEnoughFreeSpace);
        }

        private void Retry(object parameter)
        {
            // CompareExchange changes 0 to 1 and returns the previous value, so only the first of
            // several quick invocations gets through; the rest see 1 and do nothing.
            if (System.Threading.Interlocked.CompareExchange(ref _installing, 1, 0) == 0)
            {
                // The button is disabled before the retry starts.
                RetryCommand.RaiseCanExecuteChanged();
                _installationState.Retry();
                _navigationService.NavigateTo<InstallProgressBigViewModel>();
            }
        }

        private bool CanRetry(object parameter)
        {
            return _installing == 0;
        }

        private double GetMinFreeSpaceText()
        {
            var verificationInfoList = _verificationInfoFactory.Create();
            var freeSpaceVerificationInfo = verificationInfoList?.OfType<FreeSpaceVerificationInfo>().FirstOrDefault();

            // The lifted comparison is false when the list or the info is null. For example, a
            // minimum of 5 returns 5, while a minimum of 0 falls through to 3.
            if (freeSpaceVerificationInfo?.MinFreeSpaceInGigabytes > 0)
            {
                return freeSpaceVerificationInfo.MinFreeSpaceInGigabytes;
            }

            return DefaultRequiredSpaceInGigabytes;
        }
    }
}
