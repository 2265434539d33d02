using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution
{
	/// <summary>
	/// Creates application installers.
	/// </summary>
	public interface IInstallerFactory
	{
		/// <summary>
		/// Creates an installer for the given install info.
		/// </summary>
		IApplicationInstaller Create(InstallInfo installInfo);
	}
}
