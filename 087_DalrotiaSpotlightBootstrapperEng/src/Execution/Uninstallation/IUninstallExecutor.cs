using System;
using System.Collections.Generic;


namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Uninstallation
{
	/// <summary>
	/// Executes the uninstaller of an application
	/// </summary>
	public interface IUninstallExecutor
	{
		/// <summary>
		/// Puts packages in the queue in order to be processed
		/// </summary>
		/// <param name="packages">A collection of packages to process</param>
		void EnqueueRange(IEnumerable<StatefulApplicationPackage> packages);

		/// <summary>
		/// Occurs when package uninstaller process is starting
		/// </summary>
		event EventHandler<OperationEventArgs> UninstallStarted;

		/// <summary>
		/// Occurs when package uninstaller process is finished
		/// </summary>
		event EventHandler<OperationFinishedEventArgs> UninstallFinished;

		/// <summary>
		/// Occurs when package uninstall process was cancelled
		/// </summary>
		event EventHandler<OperationEventArgs> UninstallCancelled;
	}
}
