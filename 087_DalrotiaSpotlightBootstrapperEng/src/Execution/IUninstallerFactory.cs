using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Uninstallation;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution
{
	/// <summary>
	/// Creates application uninstallers.
	/// </summary>
	public interface IUninstallerFactory
	{
		/// <summary>
		/// Creates an uninstaller for the given uninstall info.
		/// </summary>
		IApplicationUninstaller Create(UninstallInfo uninstallInfo);
	}
}
