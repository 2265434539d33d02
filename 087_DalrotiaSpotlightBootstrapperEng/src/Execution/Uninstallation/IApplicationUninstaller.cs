using System;


namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Uninstallation
{
	/// <summary>
	/// Provides uninstallation run mechanism.
	/// </summary>
	public interface IApplicationUninstaller
	{
		/// <summary>
		/// Starts the run process using the settings provided in <paramref name="context"/>.
		/// </summary>
		/// <param name="context">Describes the run process parameters.</param>
		void Start(IUninstallationContext context);

		/// <summary>
		/// Occurs when the run process is finished.
		/// </summary>
		event EventHandler<UninstallationFinishedEventArgs> UninstallationFinished;
	}
}
