using System;


namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation
{
	/// <summary>
	/// Installs items from an in-memory queue
	/// </summary>
	public interface IInstallScheduler
	{
		/// <summary>
		/// Gets a value indicating whether operation is in progress
		/// </summary>
		/// <returns></returns>
		bool IsBusy();

		/// <summary>
		/// Adds the specified context in the queue for later processing
		/// </summary>
		/// <param name="installationContext">Contains operation information</param>
		void Enqueue(InstallationContext installationContext);

		/// <summary>
		/// Clears the scheduler queue
		/// </summary>
		void ClearQueue();

		/// <summary>
		/// Stops the currently running installer process with the specified timeout in <paramref name="gracefulTimeout"/>.
		/// </summary>
		/// <param name="gracefulTimeout">How long passes until the process is terminated.</param>
		void TerminateCurrent(TimeSpan gracefulTimeout);

		/// <summary>
		/// Occurs when install operation is starting
		/// </summary>
		event EventHandler<StartedEventArgs> Started;

		/// <summary>
		/// Occurs when install operation is finished
		/// </summary>
		event EventHandler<InstallationFinishedEventArgs> Finished;

		/// <summary>
		/// Occurs when operation is retried after a failure.
		/// </summary>
		event EventHandler<InstallationFinishedEventArgs> Retrying;
	}
}
