using System.IO;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation
{
    /// <summary>
    /// Provides bundled installer information
    /// </summary>
    public interface IBundledInstallerProvider
    {
		/// <summary>
		/// Create a short path format for executable installer
		/// </summary>
		/// <param name="packageId">The name of the packageInfo in particular</param>
		/// <param name="customFileName"> Name of bundled installer if empty the <paramref name="packageId"/> is used</param>
		/// <param name="installerType">Type of installer</param>
		/// <returns><see cref="FileInfo"/> instance</returns>
		FileInfo GetBundledInstaller(string packageId, string customFileName, InstallerType installerType);
	}
}
