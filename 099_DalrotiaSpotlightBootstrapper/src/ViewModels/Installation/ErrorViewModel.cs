/*
 * Shows the error screen after a failed verification or deployment. On arrival it reads a
 * VerificationResult from the navigation data and picks a title, text, icon and optional main
 * action for that result. It then restores the window to normal and resets the retry command. The
 * rollback command tracks a Cancel click and moves to the rollback view. Close marks the
 * installation state complete and exits with a code mapped from the result stored at arrival.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Dalrotia.Spotlight.Bootstrapper.Commands;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Verifiers;
using Dalrotia.Spotlight.Bootstrapper.Engine.Tracking;
using Dalrotia.Spotlight.Bootstrapper.Engine.Verification;
using Dalrotia.Spotlight.Bootstrapper.Flows;
using Dalrotia.Spotlight.Bootstrapper.Helper;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using Dalrotia.Spotlight.Bootstrapper.Services.Navigation;
using Dalrotia.Spotlight.Bootstrapper.Translation;
using Dalrotia.Spotlight.Bootstrapper.ViewModels.Errors;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.ViewModels.Installation
{
    [ExportEx(typeof(ErrorViewModel))]
    internal sealed class ErrorViewModel : ViewModelBase, INavigationAware, INavigationSource, IClosable
    {
        private readonly IMainWindowHelper _mainWindowHelper;
        private readonly ITranslationManager _translationManager;
        private readonly IIncompatibleSecurityAppVerifier _incompatibleSecurityAppVerifier;
        private readonly IInstallationState _installationState;
        private readonly INavigationService _navigationService;
        private readonly IEventTracker _eventTracker;
        /// <summary>
        /// Action buttons are built once in the constructor and reused; GetErrorModel hands one of
        /// them to the builder for the results that offer an action.
        /// </summary>
        private readonly CommandModel _retryCommand;
        private readonly CommandModel _installUpdatesCommand;
        private readonly ILogger _logger = LoggerFactory.GetLogger<ErrorViewModel>();

        private CommandModel? _mainCommand;
        /// <summary>
        /// Set on each arrival at this view and read again by Close to choose the exit code.
        /// </summary>
        private VerificationResult _verificationResult;
        private string? _errorTitle;
        private string? _errorText;
        private Icon _iconType;

        public ErrorViewModel(
            IMainWindowHelper mainWindowHelper,
            ITranslationManager translationManager,
            IIncompatibleSecurityAppVerifier incompatibleSecurityAppVerifier,
            IInstallationState installationState,
            INavigationService navigationService,
            IEventTracker eventTracker,
            IRetryDeploymentCommand retryDeploymentCommand,
            IOpenDotNetUpdateUrlCommand openDotNetUpdateUrlCommand)
        {

            _mainWindowHelper = mainWindowHelper;
            _translationManager = translationManager;
            _incompatibleSecurityAppVerifier = incompatibleSecurityAppVerifier;
            _installationState = installationState;
            _navigationService = navigationService;
            _eventTracker = eventTracker;
            RollbackCommand = new RelayCommand(Rollback);

            _retryCommand = new CommandModel(
                title: "ErrorRetryButton",
                automationId: "btnRetry",
                command: retryDeploymentCommand);

            _installUpdatesCommand = new CommandModel(
                title: "ErrorInstallUpdatesButton",
                automationId: "btnInstallUpdates",
                command: openDotNetUpdateUrlCommand);
        }

        public CommandModel? MainCommand
        {
            get => _mainCommand;
            private set => SetProperty(ref _mainCommand, value);
        }

        public System.Windows.Input.ICommand RollbackCommand { get; }

        public bool IsNavigatingAwayAllowed => true;

        public string? ErrorTitle
        {
            get => _errorTitle;
            private set => SetProperty(ref _errorTitle, value);
        }

        public string? ErrorText
        {
            get => _errorText;
            private set => SetProperty(ref _errorText, value);
        }

        public Icon IconType
        {
            get => _iconType;
            private set => SetProperty(ref _iconType, value);
        }

        public void OnNavigatedTo(NavigationRequestedEventArgs args)
        {
            // Callers such as InstallProgressModel pass the engine's VerificationResult as
            // ExtraData. A null args, missing data or data of another type all fall back to
            // default(VerificationResult), which then goes through the same switch as any other
            // result.
            _verificationResult = (args?.ExtraData as VerificationResult?) ?? default(VerificationResult);
            _logger.Info($"Error view open with verification result: {_verificationResult}");

            UpdateErrorMessage(_verificationResult);

            _mainWindowHelper.SetWindowState(WindowState.Normal);
            ((IRetryDeploymentCommand)_retryCommand.Command).Reset();
        }

        public void OnNavigatedFrom()
        {
        }

        public void Close()
        {
            // Complete runs before the window closes, so the installation state is finished by the
            // time the exit code is handed over.
            _installationState.Complete();
            _mainWindowHelper.Close(ExitCodeMap.For(_verificationResult));
        }

        private void Rollback()
        {
            _eventTracker.ButtonClick("Cancel");

            _navigationService.NavigateTo<RollbackViewModel>();
        }

        private void UpdateErrorMessage(VerificationResult verificationResult)
        {
            ErrorModel model = GetErrorModel(verificationResult);

            ErrorTitle = model.ErrorTitle;
            ErrorText = model.ErrorDescription;
            IconType = model.IconType;
            MainCommand = model.MainCommand;
        }

        [SuppressMessage("ReSharper", "ConvertSwitchStatementToSwitchExpression")]
        private ErrorModel GetErrorModel(VerificationResult verificationResult)
        {
            // Most cases go through the builder with translation ids. The
            // incompatible-security-app case translates its own strings because its subtitle needs
            // the detected app name inserted. Only the no-internet, .NET-updates and fallback
            // cases pass a main command: the first and last pass retry, the second passes the
            // install-updates command.
            var builder = new ErrorModelBuilder(_translationManager);

            switch (verificationResult)
            {
                case VerificationResult.NotSupportedOperatingSystemVersion:
                    return builder.FromLocIds("ErrorTitleNotSupportedOs", "ErrorTextNotSupportedOs", Icon.Error);

                // Embargo is the only result shown with an Info icon; every other case uses Error.
                case VerificationResult.Embargo:
                    return builder.FromLocIds("ErrorTitleEmbargoCountry", "ErrorTextEmbargoCountry", Icon.Info);

                case VerificationResult.OtherIncompatibleSecurityAppDetected:
                    return ErrorModelBuilder.Translated(_translationManager.Translate("AnotherSecurityAppInstalled_Title"),
                                                        _translationManager.TranslateFormat("AnotherSecurityAppInstalled_SubTitle",
                                                                                            _incompatibleSecurityAppVerifier.FirstDetectedSecurityAppName),
                                                        Icon.Error);

                case VerificationResult.NoInternetConnection:
                    return builder.FromLocIds("NoInternetConnection_Title", "NoInternetConnection_SubTitle", Icon.Error, _retryCommand);

                case VerificationResult.DotNetUpdatesRequired:
                    return builder.FromLocIds("ErrorTitleInstallUpdates", "ErrorTextInstallDotNetUpdates", Icon.Error, _installUpdatesCommand);

                // Any result without its own case gets the generic error text and a retry button.
                default:
                    return builder.FromLocIds("ErrorTitle", "ErrorText", Icon.Error, _retryCommand);
            }
        }
    }
}
