/*
 * Drives one install run through the install service and exposes its progress as an
 * InstallationState. Start and Retry set State to Running, subscribe to the service's Finished
 * event and launch the asynchronous operation. OnInstallationFinished unsubscribes, stores the
 * event arguments and converts the result to a state; on success or user cancellation it runs the
 * completion hooks. IsFinished turns true after the first finished event and stays true across
 * retries. Complete needs a finished event first, because it hands the hooks the stored arguments.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine;
using Dalrotia.Spotlight.Bootstrapper.Services.Installation;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using Dalrotia.Common.Guards;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Flows
{
    [ExportEx(typeof(IInstallationFlow))]
    [ExportEx(typeof(IInstallationState))]
    internal sealed class InstallationFlow : IInstallationFlow, IInstallationState
    {
        public InstallationFlow(
            IInstallService service,
            IInstallationFlowHooks installationFlowHooks,
            ILogger<InstallationFlow> logger)
        {
            _service = service;
            _installationFlowHooks = installationFlowHooks;
            _logger = logger;
        }

        public bool IsFinished => _lastFinishedArgs != null;

        public InstallationState State { get; private set; }

        public void Start()
        {
            _logger.Info("Start installation...");
            State = InstallationState.Running;

            _installationFlowHooks.OnStart();
            // The handler removes itself on the first finished event, so each Start or Retry
            // subscribes for exactly one operation.
            _service.Finished += OnInstallationFinished;
            _service.StartAsync();
        }

        public void Cancel()
        {
            _logger.Info("Cancel installation...");
            State = InstallationState.Cancelled;

            _service.Cancel();
        }

        /// <summary>
        /// Resume is a full restart: it runs the start hooks and launches the service again, unlike
        /// Retry, which skips the hooks.
        /// </summary>
        public void Resume()
        {
            Start();
        }

        public void Retry()
        {
            _logger.Info("Retrying installation...");
            State = InstallationState.Running;

            _service.Finished += OnInstallationFinished;
            _service.RetryAsync();
        }

        public void Complete()
        {
            _installationFlowHooks.OnComplete(_lastFinishedArgs);
        }

        private void OnInstallationFinished(object sender, EngineOperationFinishedEventArgs e)
        {
            _service.Finished -= OnInstallationFinished;

            _lastFinishedArgs = e;
            State = ConvertToState(e.EngineOperationResult);
            // Failures and restart-required results are not completed here; they wait for a Retry
            // or an explicit Complete call.
            if (e.EngineOperationResult == EngineOperationResult.Successful || e.EngineOperationResult == EngineOperationResult.UserCancelled)
            {
                Complete();
            }
        }

        private InstallationState ConvertToState(EngineOperationResult operationResult)
        {
            switch (operationResult)
            {
                case EngineOperationResult.Successful:
                    return InstallationState.Successful;
                // A restart-required result is reported as Cancelled, the same as a user
                // cancellation, but only a user cancellation completes automatically.
                case EngineOperationResult.RestartRequired:
                case EngineOperationResult.UserCancelled:
                    return InstallationState.Cancelled;
                default:
                    return InstallationState.Error;
            }
        }

        private readonly IInstallService _service;
        private readonly ILogger _logger;
        private EngineOperationFinishedEventArgs _lastFinishedArgs;
        private readonly IInstallationFlowHooks _installationFlowHooks;
    }
}
