/*
 * Runs the engine deployment on a background thread and turns the engine's progress and finish
 * events into taskbar state, navigation and telemetry. The constructor subscribes to both engine
 * events, and progress events are passed on to this service's own DeployProgressChanged
 * subscribers. After DeployAsync starts a run, the finish handler shows the restart screen or the
 * error screen, launches the UI and closes, or does nothing after a cancel. A restart or error
 * result sets a flag that stops later progress events from overwriting the paused or error taskbar
 * state.
 */
using System;
using System.Threading;

using Dalrotia.Spotlight.Bootstrapper.Logging;
using Dalrotia.Spotlight.Bootstrapper.Core;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Opera;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Helper;
using Dalrotia.Spotlight.Bootstrapper.ViewModels;
using Dalrotia.Spotlight.Bootstrapper.Engine;
using Dalrotia.Spotlight.Bootstrapper.Engine.Verification;
using Dalrotia.Spotlight.Bootstrapper.Services.Navigation;
using Dalrotia.Spotlight.Bootstrapper.Telemetry.Interface;
using DryIocAttributes;
using Microsoft.Windows.Shell;

namespace Dalrotia.Spotlight.Bootstrapper.Services.Deployment
{
    /// <summary>
    /// Exported to the DryIoc container as IDeploymentService; AppendNotKeyed adds this as a
    /// further unkeyed registration if that service type is already exported.
    /// </summary>
    [ExportEx(typeof(IDeploymentService), IfAlreadyExported.AppendNotKeyed)]
    public class DeploymentService : IDeploymentService
    {
        #region Fields and Constructor

        private readonly IEngine _engine;
        private readonly IDeploymentInfoCreator _deploymentInfoCreator;
        private readonly ISpotlightOpener _spotlightOpener;
        private readonly IMainWindowHelper _mainWindowHelper;
        private readonly INavigationService _navigationService;
        private readonly IEventTracker _eventTracker;
        private readonly IRestartStateHelper _restartStateHelper;
        private readonly IOperaFlagHelper _operaFlagHelper;
        private readonly ILogger<DeploymentService> _logger;
        /// <summary>
        /// Set once a restart or failure result arrives and never cleared here, so from then on the
        /// progress handler leaves the taskbar alone.
        /// </summary>
        private bool _hasRestartOrErrorState;

        public DeploymentService(IEngine engine, IDeploymentInfoCreator deploymentInfoCreator, ISpotlightOpener spotlightOpener,
                                 IMainWindowHelper mainWindowHelper, INavigationService navigationService, IEventTracker eventTracker,
                                 IRestartStateHelper restartStateHelper, IOperaFlagHelper operaFlagHelper, ILogger<DeploymentService> logger)
        {
            _deploymentInfoCreator = deploymentInfoCreator;
            _spotlightOpener = spotlightOpener;
            _mainWindowHelper = mainWindowHelper;
            _navigationService = navigationService;
            _logger = logger;

            _engine = engine;
            _eventTracker = eventTracker;
            _restartStateHelper = restartStateHelper;
            _operaFlagHelper = operaFlagHelper;

            _engine.DeployFinished += OnDeployFinished;
            _engine.DeployProgressChanged += (sender, args) =>
                                             {
                                                 // The guard reads the engine's current Progress, not
                                                 // args.Progress; at 100 or after a restart or error
                                                 // the taskbar keeps what the finish handler set, but
                                                 // subscribers still receive every event.
                                                 if (!_hasRestartOrErrorState && Progress < 100)
                                                 {
                                                     _mainWindowHelper.SetTaskbarState(TaskbarItemProgressState.Normal, args.Progress);
                                                 }
                                                 DeployProgressChanged?.Invoke(sender, args);
                                             };
        }

        #endregion

        #region IDeploymentService Members

        public int Progress => _engine.Progress;

        public bool AllowInstalling
        {
            get => _engine.AllowInstalling;
            set => _engine.AllowInstalling = value;
        }

        public event EventHandler<DeployProgressChangedEventArgs> DeployProgressChanged;

        public void DeployAsync()
        {
            // IsBackground lets the process exit without waiting for this thread; the call returns
            // at once and results come back only through the engine events.
            var thread = new Thread(Deploy) { IsBackground = true };
            thread.Start();
        }

        public void Cancel()
        {
            try
            {
                // "User cancelled" is logged only if the engine call returns; an exception is
                // logged instead and not rethrown to the caller.
                _engine.Cancel();
                _logger.Info("User cancelled");
            }
            catch (Exception e)
            {
                _logger.Error(e, "Cancel failed");
            }
        }
        #endregion
        #region Utility Methods

        private void Deploy()
        {
            try
            {
                // InstallStart is counted before the deployment info is built, so it is tracked
                // even when CreateDeploymentInfo or Deploy throws; such exceptions are logged and
                // end the thread.
                _eventTracker.InstallStart();
                _engine.Deploy(_deploymentInfoCreator.CreateDeploymentInfo());
            }
            catch (Exception e)
            {
                _logger.Error(e, "Deploy failed");
            }
        }

        private void OnDeployFinished(object sender, DeployFinishedEventArgs e)
        {
            TrackDeployFinished(e);

            // Restart takes precedence over DeploymentResult and returns early, so the Opera flags
            // below are not reset on this path.
            if (e.RestartRequired)
            {
                _restartStateHelper.SetRestartRequiredState();
                _hasRestartOrErrorState = true;
                _mainWindowHelper.SetTaskbarState(TaskbarItemProgressState.Paused, Progress);
                _navigationService.NavigateTo<RestartViewModel>();
                return;
            }

            // note: value cached, since HasOperaBeenInstalled gets reset in the next step
            bool hasOperaBeenInstalled = _operaFlagHelper.HasOperaBeenInstalled;
            // Both Opera flags are cleared for every non-restart outcome, including cancel and
            // failure.
            _operaFlagHelper.IsOperaInstallationEnabled = false;
            _operaFlagHelper.HasOperaBeenInstalled = false;

            switch (e.DeploymentResult)
            {
                case DeploymentResult.ActionFailure:
                case DeploymentResult.DownloadFailure:
                case DeploymentResult.VerificationFailure:
                    _hasRestartOrErrorState = true;
                    _mainWindowHelper.SetTaskbarState(TaskbarItemProgressState.Error, 100);
                    // Only a NotSupportedOs verification result yields a specific reason; for
                    // example, a DownloadFailure with any other verification result shows
                    // ErrorReason.Unknown.
                    _navigationService.NavigateTo<ErrorViewModel>(GetErrorReason(e.VerificationResult));
                    break;
                case DeploymentResult.Success:
                    _mainWindowHelper.SetTaskbarState(TaskbarItemProgressState.Normal, 100);
                    LaunchSpotlightUi(hasOperaBeenInstalled);
                    _mainWindowHelper.Close(ExitCode.Success);
                    break;
                // A cancel leaves the taskbar, screen and window unchanged; only telemetry and the
                // Opera flag reset have happened.
                case DeploymentResult.UserCancel:
                    break;
                default:
                    // A result not handled here throws inside the event handler after telemetry
                    // and the Opera flags have already been updated.
                    throw new ArgumentException($"Unknown {nameof(DeploymentResult)} {e.DeploymentResult}", nameof(e));
            }
        }

        private void LaunchSpotlightUi(bool hasOperaBeenInstalled)
        {
            // Example: with hasOperaBeenInstalled true the option becomes ShowUiWhenUserIsAdmin |
            // ShowOperaDeploymentFinished; otherwise only the admin option is passed.
            var option = SpotlightLaunchUiOptions.ShowUiWhenUserIsAdmin;
            if (hasOperaBeenInstalled)
            {
                option |= SpotlightLaunchUiOptions.ShowOperaDeploymentFinished;
            }

            _spotlightOpener.LaunchUi(option);
        }

        private static ErrorReason GetErrorReason(VerificationResult verificationResult)
        {
            if (verificationResult == VerificationResult.NotSupportedOs)
            {
                return ErrorReason.NotSupportedOs;
            }
            return ErrorReason.Unknown;
        }

        private void TrackDeployFinished(DeployFinishedEventArgs eventArgs)
        {
            // The result is sent as its enum name, such as "Success" or "UserCancel".
            _eventTracker.InstallEnd(eventArgs.RestartRequired, eventArgs.DeploymentResult.ToString());
        }
        #endregion
    }
    public enum ErrorReason
    {
        Unknown, NotSupportedOs
    }
    public enum ContinueDeploymentDecision
    {
        Deploy, DoNothing
    }
}
