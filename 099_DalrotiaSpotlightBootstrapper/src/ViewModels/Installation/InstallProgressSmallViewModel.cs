/*
 * Backs the compact progress view shown during installation. While the view is current it listens
 * to the download status feed and mirrors each status onto Status and the taskbar through the
 * dispatcher. It drops the subscription when navigated away. Arriving with a Continue decision
 * resumes the installation state. The cancel button cancels nothing itself: it returns to the big
 * progress view with CancelRequest.Instance, and the confirmation dialog opens there. The class
 * implements INonClosable rather than IClosable and has no Close method.
 */
using Dalrotia.Spotlight.Bootstrapper.Commands;
using Dalrotia.Spotlight.Bootstrapper.Engine;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Download;
using Dalrotia.Spotlight.Bootstrapper.Flows;
using Dalrotia.Spotlight.Bootstrapper.Helper;
using Dalrotia.Spotlight.Bootstrapper.Reactive;
using Dalrotia.Spotlight.Bootstrapper.Reactive.Disposables;
using Dalrotia.Spotlight.Bootstrapper.Services.Installation;
using Dalrotia.Spotlight.Bootstrapper.Services.Navigation;
using Dalrotia.Spotlight.Bootstrapper.Translation;
using DryIocAttributes;
using Microsoft.Windows.Shell;
using System;
using System.Windows.Input;

namespace Dalrotia.Spotlight.Bootstrapper.ViewModels.Installation
{
    [ExportEx(typeof(InstallProgressSmallViewModel))]
    internal sealed class InstallProgressSmallViewModel : ViewModelBase, INavigationAware, INavigationSource, INonClosable, IDisposable
    {
        private readonly IInstallationState _installationState;
        private readonly IDownloadStatusFeed _downloadStatusFeed;
        private readonly IMainWindowHelper _mainWindowHelper;
        private readonly ITranslationManager _translationManager;
        private readonly INavigationService _navigation;
        private readonly IDispatcher _dispatcher;
        /// <summary>
        /// Holds the current feed subscription: replaced in OnNavigatedTo, set to null in
        /// OnNavigatedFrom and disposed in Dispose.
        /// </summary>
        private readonly SerialDisposable _statusSubscription = new SerialDisposable();

        private DownloadStatus _status;

        public InstallProgressSmallViewModel(
            IInstallationState installationState,
            IDownloadStatusFeed downloadStatusFeed,
            IMainWindowHelper mainWindowHelper,
            ITranslationManager translationManager,
            IInstallProgressModel progressModel,
            INavigationService navigation,
            IDispatcher dispatcher)
        {
            // The big progress view does not set ViewSize; only this view sets it to Small.
            ViewSize = ViewSize.Small;
            _installationState = installationState;
            _downloadStatusFeed = downloadStatusFeed;
            _mainWindowHelper = mainWindowHelper;
            _translationManager = translationManager;
            _navigation = navigation;
            _dispatcher = dispatcher;
            ProgressModel = progressModel;

            CancelCommand = new RelayCommand(Cancel);
        }

        public IInstallProgressModel ProgressModel { get; }

        public bool IsNavigatingAwayAllowed => true;

        public DownloadStatus Status
        {
            get => _status;
            private set => SetProperty(ref _status, value);
        }

        /// <summary>
        /// Uses the same fixed "4-5" range as the big view, with a different translation id.
        /// </summary>
        public string InstallingStatusText => string.Format(_translationManager.Translate("InstallProgressSmallRemainingTime"), "4-5");

        public string PausedNoInternetConnectionTitle => _translationManager.Translate("InstallPausedSmallNoInternetConnectionTitle");

        public string PausedNoInternetConnectionStatusText => _translationManager.Translate("InstallPausedSmallNoInternetConnectionSubTitle");

        public ICommand CancelCommand { get; }

        public void OnNavigatedTo(NavigationRequestedEventArgs args)
        {
            // A new subscription is made on every arrival, including repeated trips back from the
            // big view.
            _statusSubscription.Disposable = _downloadStatusFeed.Subscribe(OnDownloadStatusUpdated);
            // Only ContinueDeploymentDecision.Continue calls Resume; any other decision, null args
            // or other data leave the state as it is.
            if (args?.ExtraData is ContinueDeploymentDecision decision)
            {
                if (decision == ContinueDeploymentDecision.Continue)
                {
                    _installationState.Resume();
                }
            }
        }

        public void OnNavigatedFrom()
        {
            _statusSubscription.Disposable = null;
        }

        public void Dispose()
        {
            _statusSubscription.Dispose();
        }

        private void OnDownloadStatusUpdated(DownloadStatus status)
        {
            // Applied through the dispatcher, as in InstallProgressModel. Only Paused shows a
            // paused taskbar; every other status shows Normal.
            _dispatcher.Invoke(() =>
            {
                _mainWindowHelper.SetState(status == DownloadStatus.Paused ? TaskbarItemProgressState.Paused : TaskbarItemProgressState.Normal);
                Status = status;
            });
        }

        private void Cancel()
        {
            // Goes back to the big view instead of cancelling, so the user confirms through the
            // dialog there.
            _navigation.NavigateTo<InstallProgressBigViewModel>(CancelRequest.Instance);
        }
    }
}
