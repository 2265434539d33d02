/*
 * Drives the large progress screen and the cancel confirmation during installation. On arrival it
 * schedules an automatic switch to the small progress view and keeps the returned context, which
 * is cancelled on leaving or when the user confirms cancellation. A cancel can come from the
 * button, from a window close or from a CancelRequest passed in by the small view. Each of these
 * publishes CancelDialogShown and raises ShowDialogRequested. A Yes answer stops the flow and goes
 * to rollback, while No publishes CancelDialogNoCancel.
 */
using System;
using System.Windows.Forms;
using System.Windows.Input;
using Dalrotia.Spotlight.Bootstrapper.Engine.Tracking;
using Dalrotia.Spotlight.Bootstrapper.Flows;
using Dalrotia.Spotlight.Bootstrapper.Helper;
using Dalrotia.Spotlight.Bootstrapper.Helper.Dialog;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using Dalrotia.Spotlight.Bootstrapper.Services.Messaging;
using Dalrotia.Spotlight.Bootstrapper.Services.Navigation;
using Dalrotia.Spotlight.Bootstrapper.Translation;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.ViewModels.Installation
{
    [ExportEx(typeof(InstallProgressBigViewModel))]
    internal class InstallProgressBigViewModel : ViewModelBase, INavigationAware, INavigationSource, IDialogResultAware, IClosable
    {
        private readonly IInstallationFlow _installationFlow;
        private readonly INavigationService _navigationService;
        private readonly ITranslationManager _translationManager;
        private readonly IEventTracker _eventTracker;
        private readonly ILogger _logger;

        private ICommand? _cancelCommand;
        private INavigationContext? _delayedNavigation;

        public event EventHandler<ShowDialogRequestedEventArgs>? ShowDialogRequested;

        /// <summary>
        /// Created on first access and cached, so OnNavigatedTo and the bound view use the same
        /// instance.
        /// </summary>
        public ICommand CancelCommand => _cancelCommand ?? (_cancelCommand = new RelayCommand(Cancel, CanCancel));

        public bool IsNavigatingAwayAllowed => true;

        /// <summary>
        /// Both spans go unchanged to NavigateTo&lt;InstallProgressSmallViewModel&gt; in
        /// OnNavigatedTo.
        /// </summary>
        private readonly TimeSpan _navigateAfter = TimeSpan.FromSeconds(10);
        private readonly TimeSpan _delayAfterUserActionCompleted = TimeSpan.FromSeconds(2);

        public InstallProgressBigViewModel(
            IInstallationFlow installationFlow,
            INavigationService navigationService,
            ITranslationManager translationManager,
            IEventTracker eventTracker,
            IInstallProgressModel progressModel,
            ILogger<InstallProgressBigViewModel> logger)
        {
            _installationFlow = installationFlow;
            _navigationService = navigationService;
            _translationManager = translationManager;
            _eventTracker = eventTracker;
            _logger = logger;
            ProgressModel = progressModel;
        }

        public IInstallProgressModel ProgressModel { get; }

        /// <summary>
        /// The remaining-time range is fixed at "4-5" and passed as the format's first argument to
        /// the translated pattern.
        /// </summary>
        public string InstallProgressBigRemainingTime => string.Format(_translationManager.Translate("InstallProgressBigRemainingTime"), "4-5");

        public void OnNavigatedTo(NavigationRequestedEventArgs args)
        {
            _logger.Info("Navigated to progress screen");
            // The switch is scheduled before the cancel check below, so a cancel request also
            // leaves a pending switch until the dialog is answered Yes or the view is left.
            _delayedNavigation = _navigationService.NavigateTo<InstallProgressSmallViewModel>(_navigateAfter, _delayAfterUserActionCompleted);

            // The small view sends CancelRequest.Instance from its cancel button, so the
            // confirmation dialog opens right after this view appears.
            if (args.ExtraData is CancelRequest)
            {
                CancelCommand.Execute(null);
            }
        }

        public void OnNavigatedFrom()
        {
            _delayedNavigation?.Cancel();
        }

        public void InterpretDialogResult(DialogResult result)
        {
            // Cancel
            if (result == DialogResult.Yes)
            {
                // The pending switch to the small view is cancelled first, so it is no longer
                // pending when the flow is cancelled and rollback starts.
                _delayedNavigation?.Cancel();
                _installationFlow.Cancel();
                _navigationService.NavigateTo<RollbackViewModel>();
            }
            // No, continue installation
            else if (result == DialogResult.No)
            {
                // Any other dialog result does nothing here.
                MessagingService.Default.Publish(new CancelDialogNoCancel());
            }
        }

        public void Close()
        {
            MessagingService.Default.Publish(new CancelDialogShown());
            ShowDialogRequested?.Invoke(this, new ShowDialogRequestedEventArgs());
        }

        /// <summary>
        /// Always true, so this command never disables cancelling.
        /// </summary>
        private static bool CanCancel(object? parameter)
        {
            return true;
        }

        private void Cancel(object? parameter)
        {
            _eventTracker.ButtonClick("Cancel");
            Close();
        }
    }
}
