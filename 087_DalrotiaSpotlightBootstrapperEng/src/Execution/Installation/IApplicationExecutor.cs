using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using System;


namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation
{
	/// <summary>
	/// Executes the installer of an application
	/// </summary>
	public interface IApplicationExecutor
	{
		/// <summary>
		/// Puts packages in the queue in order to be downloaded and/or processed
		/// </summary>
		/// <param name="packages">An enumeration of packages to process</param>
		void Enqueue(params ApplicationPackageInfo[] packages);

		/// <summary>
		/// Stops the install operation
		/// </summary>
		void Cancel();

		/// <summary>
		/// Occurs when package is being downloaded
		/// </summary>
		event EventHandler<DownloadStartedEventArgs> DownloadStarted;

		/// <summary>
		/// Occurs when package download progress is changed
		/// </summary>
		event EventHandler<DownloadProgressChangedEventArgs> DownloadProgressChanged;

		/// <summary>
		/// Occurs when package download is finished
		/// </summary>
		event EventHandler<DownloadFinishedEventArgs> DownloadFinished;

		/// <summary>
		/// Occurs when package installer process is starting
		/// </summary>
		event EventHandler<OperationEventArgs> InstallStarted;

		/// <summary>
		/// Occurs when package installer process is finished
		/// </summary>
		event EventHandler<OperationFinishedEventArgs> InstallFinished;

		/// <summary>
		/// Occurs when the installation is retried after a failure
		/// </summary>
		event EventHandler<OperationFinishedEventArgs> InstallRetrying;
	}
}
