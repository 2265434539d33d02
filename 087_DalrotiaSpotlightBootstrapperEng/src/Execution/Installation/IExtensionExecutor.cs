using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using System;


namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation
{
    /// <summary>
    /// Executes <see cref="Extension.IExtensionSideloader"/> process.
    /// </summary>
    public interface IExtensionExecutor
	{
        /// <summary>
        /// Occurs when the sideloading process is finished.
        /// </summary>
        event EventHandler<SideloadedEventArgs> Sideloaded;

		/// <summary>
		/// Puts packages in the queue in order to be processed
		/// </summary>
		/// <param name="packageInfo">The package to process</param>
		void Enqueue(ExtensionPackageInfo packageInfo);

		/// <summary>
		/// Stops the current sideload operation if any is in progress.
		/// </summary>
		void Cancel();
	}
}
