/*
 * Runs an uninstall through an IRunner and turns the runner's exit callback into an
 * UninstallationFinished event. The exit code is looked up in the UninstallInfo exit code table to
 * get an outcome and a restart flag, and these become an OperationResult together with the raw
 * code.
 */
using System;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Uninstallation
{
    public class ApplicationUninstaller : IApplicationUninstaller
    {
        private readonly IRunner _runner;

        public event EventHandler<UninstallationFinishedEventArgs> UninstallationFinished;

        public ApplicationUninstaller(IRunner runner)
        {
            _runner = runner;
        }

        public void Start(IUninstallationContext context)
        {
            _runner.Run(
                context,
                (exitCode, allowRestarting) =>
                {
                    TriggerUninstallationFinished(context, exitCode, allowRestarting);
                });
        }

        private void TriggerUninstallationFinished(IUninstallationContext context, int exitCode, bool allowRestarting)
        {
            var exitCodeDescription = context.UninstallInfo.ExitCodes.GetDescription(exitCode);
            // A run that reports allowRestarting as false never asks for a restart, even when the
            // code's description does; Runner reports that way, with -1, when it cannot start the
            // file.
            var restartRequired = allowRestarting && exitCodeDescription.RestartRequired;
            var operationResult = new OperationResult(exitCodeDescription.Outcome, restartRequired, exitCode);

            var eventArgs = new UninstallationFinishedEventArgs(context.UninstallInfo, operationResult);

            UninstallationFinished?.Invoke(this, eventArgs);
        }
    }
}
