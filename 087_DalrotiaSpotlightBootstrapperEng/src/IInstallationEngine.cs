using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using System.Collections.Generic;

namespace Dalrotia.Spotlight.Bootstrapper.Engine
{
	/// <summary>
	/// Installation operation provider
	/// </summary>
	public interface IInstallationEngine : IEngine
	{
		/// <summary>
		/// Install or upgrade specified packages.
		/// </summary>
		/// <param name="packages">An enumerable instance of packages</param>
		void Deploy(IEnumerable<PackageInfo> packages);

		/// <summary>
		/// Requests the cancellation of the current deploy operation.
		/// </summary>
		void CancelDeploy();
	}
}
