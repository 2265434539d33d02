using System.Diagnostics;

namespace Dalrotia.OE.WinCore.Utility
{
    /// <summary>
    /// Utility to run an install operation
    /// </summary>
    public interface IWindowsInstallerServiceHelper
    {
        /// <summary>
        /// Check if an msi installation is in currentlt running
        /// </summary>
        /// <returns>check result</returns>
        bool IsMsiInstallationRunning();

        /// <summary>
        /// Create a helper object for MSI process start.
        /// </summary>
        /// <param name="msiFilePath">msi path</param>
        /// <param name="commandLineParameters">install parameters</param>
        /// <returns>the start info object or null if the msiFilePath is invlaid</returns>
        ProcessStartInfo MakeMsiProcessStartInfo(string msiFilePath, string commandLineParameters);

        /// <summary>
        /// Determines if an installer file is a MSI
        /// </summary>
        /// <param name="installerPath">full path to installer file</param>
        /// <returns>true if the extention of the installer is .msi; false overweise</returns>
        bool IsMsi(string installerPath);
    }
}
