using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;


namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Uninstallation
{
	/// <summary>
	/// Contains all the necessary information for running the uninstaller process.
	/// </summary>
	public interface IUninstallationContext : IRunContext
	{
		/// <summary>
		/// Contains information for how the package is installed.
		/// </summary>
		UninstallInfo UninstallInfo { get; }
	}
}
