/*
 * Runs tracking and cleanup around an install run. OnStart records the start events. OnComplete
 * logs the result and records the end event, including whether a restart followed a first failure.
 * It then clears restart and session state depending on the outcome.
 */
using Dalrotia.Common.Guards;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using DryIocAttributes;
using Dalrotia.Spotlight.Bootstrapper.Engine;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Tracking;
using Dalrotia.Spotlight.Bootstrapper.Logging;

namespace Dalrotia.Spotlight.Bootstrapper.Flows
{
    [ExportEx(typeof(IInstallationFlowHooks))]
    internal class InstallationFlowHooks : IInstallationFlowHooks
    {
        public InstallationFlowHooks(IEventTracker eventTracker, IRestartStateHelper restartStateHelper,
            ISessionInfoStorage sessionInfoStorage, IRestartOnFirstFailureTracking restartOnFirstFailureTracking,
            ILogger<InstallationFlowHooks> logger)
        {
            _eventTracker = eventTracker;
            _restartStateHelper = restartStateHelper;
            _sessionInfoStorage = sessionInfoStorage;
            _restartOnFirstFailureTracking = restartOnFirstFailureTracking;
            _logger = logger;
        }

        public void OnStart()
        {
            _eventTracker.InstallStart();
            _eventTracker.ThirdPartyAntivirus();
        }

        public void OnComplete(EngineOperationFinishedEventArgs args)
        {
            Guard.NotNull(args, nameof(args));
            _logger.Info($"Last operation result: {args.EngineOperationResult}, restart required: {args.RestartRequired}");

            bool wasRestarted = _restartOnFirstFailureTracking.WasRestartedOnFailure(args.EngineOperationResult);
            _eventTracker.InstallEnd(args, wasRestarted);

            // Restart state is reset only when no restart is needed, so a pending restart stays
            // recorded.
            if (!args.RestartRequired)
            {
                _restartStateHelper.ResetRestartRequiredState();
            }

            // Session info survives only when a restart is required and the run did not succeed.
            // For example, a failed run needing a restart keeps it, while a successful run needing
            // a restart clears it.
            if (!args.RestartRequired || args.EngineOperationResult == EngineOperationResult.Successful)
            {
                _sessionInfoStorage.Clear();
            }
        }

        private readonly IEventTracker _eventTracker;
        private readonly IRestartStateHelper _restartStateHelper;
        private readonly ISessionInfoStorage _sessionInfoStorage;
        private readonly IRestartOnFirstFailureTracking _restartOnFirstFailureTracking;
        private readonly ILogger _logger;
    }
}
