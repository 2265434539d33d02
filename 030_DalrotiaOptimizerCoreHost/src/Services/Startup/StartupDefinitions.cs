/*
 * Shared names for the startup optimizer: folder and value names for delayed and disabled items,
 * the Run key path, the live and backup service registry keys, and a helper for the app-data
 * folder.
 */
using System.IO;

namespace Dalrotia.Optimizer.Core.Host.Services.Startup
{
    public static class StartupDefinitions
    {
        //file stuff
        public const string FileDelayLoadForAll = "Delay Load for ALL";
        public const string FileDisabledLoadForAll = "Disabled Load for ALL";
        public const string FileDelayLoadForCurrent = "Delay Load for Current";
        public const string FileDisabledLoadForCurrent = "Disabled Load for Current";

        //registry stuff
        public const string RegistryCurrentVersionRun = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run";
        public const string RegistryOptimizerDelayed = "Optimizer DelayLoad";
        public const string RegistryOptimizerDisabled = "Optimizer Disabled";

        //service stuff
        public const string RegistryKeyServices = "HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Services";
        public const string RegistryKeyServicesBackup = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Dalrotia\\Optimizer\\BootRestore\\Services";

        /// <summary>
        /// Returns the path with the variable unexpanded, so callers must expand it. For example,
        /// true gives %LocalAppdata%\Dalrotia\Optimizer\ with a trailing separator.
        /// </summary>
        public static string GetOptimizerAppData(bool currentUser)
        {
            return Path.Combine(currentUser ? "%LocalAppdata%" : "%ProgramData%", @"Dalrotia\Optimizer\");
        }
    }
}
