/*
 * Finds the installed product on a background thread and launches the program and arguments taken
 * from its uninstall string through the secure runner. Any detection or launch exception is only
 * logged, and Finished is then raised with Success either way. ProgressChanged is declared but
 * never raised.
 */
using System;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageDetectors;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Detection;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Uninstallation;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Services.AvirastMigration
{
    [ExportEx(typeof(IActionService))]
    internal sealed class OpenAvirastInstallerService : IActionService
    {
        private readonly IDetector _detector;
        private readonly ISecureRunnerFactory _secureRunnerFactory;
        private readonly ITaskRunner _taskRunner;
        private readonly ILogger _logger = LoggerFactory.GetLogger<OpenAvirastInstallerService>();

        public OpenAvirastInstallerService(IDetector detector, ISecureRunnerFactory secureRunnerFactory, ITaskRunner taskRunner)
        {
            _detector = detector;
            _secureRunnerFactory = secureRunnerFactory;
            _taskRunner = taskRunner;
        }

        public event EventHandler<EngineOperationFinishedEventArgs> Finished;
        public event EventHandler<OverallProgressChangedEventArgs> ProgressChanged;

        public BootstrapperAction Action => BootstrapperAction.OpenAvirastInstaller;

        public void StartAsync()
        {
            _taskRunner.RunOnBackgroundThread(() =>
            {
                try
                {
                    var detectionResult = _detector.Detect(AvirastDetector.DetectionInfo);
                    // UninstallationContext turns the detected uninstall string into the file and
                    // argument pair that is logged and passed to the runner.
                    var context = new UninstallationContext(detectionResult.UninstallString, new UninstallInfo());

                    _logger.Info("Starting Avirast installer from " + context.File.FullName + " with arguments: " + context.Arguments);
                    _secureRunnerFactory.Create().Run(new ApplicationContext(context.File.FullName, context.Arguments), null);
                }
                catch (Exception e)
                {
                    _logger.Warn(e, "Failed to start the process");
                }

                // Raised after the try/catch, so callers get Success even when the launch failed.
                // It is raised on the background thread, not the caller's.
                Finished?.Invoke(this, new EngineOperationFinishedEventArgs(EngineOperationResult.Success, false));
            });
        }
    }
}
