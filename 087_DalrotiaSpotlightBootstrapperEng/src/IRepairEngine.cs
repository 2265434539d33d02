using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using System.Collections.Generic;

namespace Dalrotia.Spotlight.Bootstrapper.Engine
{
	/// <summary>
	/// Repair operation provider
	/// </summary>
	public interface IRepairEngine : IEngine
	{
		/// <summary>
		/// Repairs all specified packages.
		/// </summary>
		/// <param name="packageInfos">An enumerable instance of packages.</param>
		void Repair(IEnumerable<PackageInfo> packageInfos);
	}
}
