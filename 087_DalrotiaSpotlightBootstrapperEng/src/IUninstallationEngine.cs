using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using System.Collections.Generic;

namespace Dalrotia.Spotlight.Bootstrapper.Engine
{
	/// <summary>
	/// Uninstallation operation provider
	/// </summary>
	public interface IUninstallationEngine : IEngine
	{
		/// <summary>
		/// Uninstalls all specified packages.
		/// </summary>
		/// <param name="packageInfos">An enumerable instance of packages.</param>
		void Uninstall(IEnumerable<PackageInfo> packageInfos);
	}
}
