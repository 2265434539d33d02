using System;


namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation
{
	/// <summary>
	/// Provides installation mechanism
	/// </summary>
	public interface IApplicationInstaller : IDisposable
	{
		/// <summary>
		/// Occurs when the installation process is finished.
		/// </summary>
		event EventHandler<InstallationFinishedEventArgs> InstallationFinished;

		/// <summary>
		/// Starts the installation process using the settings provided in <paramref name="installationContext"/>.
		/// </summary>
		/// <param name="installationContext">Describes the installation process parameters</param>
		void Start(InstallationContext installationContext);
	}
}
