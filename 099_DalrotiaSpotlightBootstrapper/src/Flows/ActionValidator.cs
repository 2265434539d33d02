/*
 * Decides whether the requested bootstrapper run may proceed, and maps each refusal to an exit
 * code. VerifyAction checks conditions in a fixed order and returns at the first one that fails.
 * The checks are a command-line parse error, then, for the migration action, a pending reboot or a
 * disabled feature flag. For the default action they continue with EULA acceptance, a required
 * restart and an existing deployment. The injected services are only read, so the result reflects
 * their state at the moment of the call.
 */
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageDetectors;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Migration.Avirast;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using Dalrotia.Spotlight.Bootstrapper.Helper;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Flows
{
    [ExportEx(typeof(IActionValidator))]
    public class ActionValidator : IActionValidator
    {
        public ActionValidator(
            IProgramOptions programOptions,
            IRunModeProvider runModeProvider,
            IDeploymentDetector deploymentDetector,
            IAvirastInstallationState avirastInstallationState,
            IFeature feature,
            ILogger<ActionValidator> logger)
        {
            _programOptions = programOptions;
            _runModeProvider = runModeProvider;
            _deploymentDetector = deploymentDetector;
            _avirastInstallationState = avirastInstallationState;
            _logger = logger;
            _feature = feature;
        }

        public ExitCode VerifyAction()
        {
            if (_programOptions.IsParsingError)
            {
                _logger.Warn("Cannot proceed: error parsing command line arguments.");
                return ExitCode.Failure;
            }

            // The migration checks run before the non-default shortcut below, so a migration that
            // passes them still ends up returning Success there.
            if (_programOptions.Action == BootstrapperAction.MigrateDalrotiaPm)
            {
                if (_avirastInstallationState.IsRebootPending)
                {
                    _logger.Debug("Avirast migration requires a reboot.");
                    return ExitCode.RestartRequired;
                }

                if (!_feature.IsEnabled("DalrotiaClientMigration"))
                {
                    _logger.Debug("Avirast migration feature is not enabled, cancelling.");
                    return ExitCode.Cancel;
                }
            }

            // Only the default action reaches the EULA, restart and deployment checks; for
            // example, a migration run with AcceptEula false still returns Success.
            if (_programOptions.Action != BootstrapperAction.Default)
            {
                return ExitCode.Success;
            }

            if (!_programOptions.AcceptEula)
            {
                _logger.Warn("Cannot proceed: EULA not accepted. Use AcceptEula=true command line argument.");
                return ExitCode.Failure;
            }

            // Here the restart condition comes from the run mode provider, while the migration
            // branch reads it from the installation state instead.
            if (_runModeProvider.RunMode == RunMode.RestartRequired)
            {
                _logger.Warn("Cannot proceed: restart is required.");
                return ExitCode.RestartRequired;
            }

            if (_deploymentDetector.IsAlreadyDeployed())
            {
                _logger.Warn("Cannot proceed: the product is already deployed.");
                return ExitCode.AlreadyInstalled;
            }

            return ExitCode.Success;
        }

        private readonly IProgramOptions _programOptions;
        private readonly IRunModeProvider _runModeProvider;
        private readonly IDeploymentDetector _deploymentDetector;
        private readonly ILogger _logger;
        private readonly IAvirastInstallationState _avirastInstallationState;
        private readonly IFeature _feature;
    }
}
