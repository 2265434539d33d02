/*
 * Runs a single installation per instance. Start subscribes to the context's cancellation and
 * hands the context to the runner. When the runner reports an exit code, the code is mapped
 * through the install info to an outcome, error lines are gathered from the log, and
 * InstallationFinished is raised. Cancellation stops the runner and disposes both the subscription
 * and the context.
 */
using System;
using System.Threading;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.ErrorReporting;
using Dalrotia.Spotlight.Bootstrapper.Reactive;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation
{
	internal sealed class ApplicationInstaller : IApplicationInstaller
	{
		private readonly IRunner _runner;
		private readonly ILogErrorCollector _errorCollector;

		private IDisposable _cancelSubscription;

		public ApplicationInstaller(IRunner runner, ILogErrorCollector errorCollector)
		{
			_runner = runner;
			_errorCollector = errorCollector;
		}

		public event EventHandler<InstallationFinishedEventArgs> InstallationFinished;

		public void Start(InstallationContext installationContext)
		{
			var cancelSubscription = installationContext.Cancelled.Subscribe(OnCancelled);
			// The subscription field doubles as the started flag: CompareExchange lets only the
			// first caller store it, and any later Start releases its own subscription and throws.
			if (Interlocked.CompareExchange(ref _cancelSubscription, cancelSubscription, null) != null)
			{
				cancelSubscription.Dispose();
				throw new InvalidOperationException("Cannot start the installer: Installation already started");
			}

			// If the context is already cancelled, the subscription and the context are released
			// and the runner is never started.
			if (installationContext.IsCancelled)
			{
				_cancelSubscription.Dispose();
				installationContext.Dispose();
				return;
			}

			_runner.Run(installationContext, (exitCode, isRestartAllowed) => TriggerInstallationFinished(installationContext, exitCode, isRestartAllowed));
		}

		public void Dispose()
		{
			_runner.Dispose();
		}

		private void OnCancelled(InstallationContext context)
		{
			_runner.Cancel();
			_cancelSubscription.Dispose();
			context.Dispose();
		}

		private void TriggerInstallationFinished(InstallationContext context, Int32 exitCode, Boolean allowRestarting)
		{
			context.Dispose();

			var exitCodeDescription = context.InstallInfo.ExitCodes.GetDescription(exitCode);

			var outcome = exitCodeDescription.Outcome;
			// A restart is required only when the runner allows restarting and the exit code's
			// description also asks for one.
			var restartRequired = allowRestarting && exitCodeDescription.RestartRequired;

			var errorLines = context.InstallInfo.LogErrorDetection != null
				? _errorCollector.CollectErrorLines(context.InstallInfo.LogErrorDetection, context.InstallInfo.LogFileLocation)
				: new String[0];

			var operationResult = new OperationResult(outcome, restartRequired, exitCode, errorLines);
			var eventArgs = new InstallationFinishedEventArgs(context, operationResult, false);
			InstallationFinished?.Invoke(this, eventArgs);
		}
	}
}
