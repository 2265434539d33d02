/*
 * Decides whether .NET Framework meets a configured minimum version by asking a version provider
 * for the installed version and comparing the two. A missing version and one below the minimum
 * both give NotInstalled, and an equal or higher version gives Installed. Each outcome is logged.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using System;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Detection
{
    /// <summary>
    /// Detects an installed version of .NET Framework.
    /// </summary>
    public class DotNetPackageDetector : IPackageDetector
    {
        private readonly IFrameworkVersionProvider _frameworkVersionProvider;
        private readonly DotNetDetectionInfo _dotNetDetectionInfo;
        private readonly ILogger _logger;

        public DotNetPackageDetector(DotNetDetectionInfo dotNetDetectionInfo, IFrameworkVersionProvider frameworkVersionProvider, ILogger<DotNetPackageDetector> logger)
        {
            _dotNetDetectionInfo = dotNetDetectionInfo;
            _logger = logger;
            _frameworkVersionProvider = frameworkVersionProvider;
        }

        public PackageState Detect()
        {
            _logger.Info($"Detecting .NET Framework {_dotNetDetectionInfo.MinimumVersion}");

            Version installedVersion = _frameworkVersionProvider.GetInstalledVersion();
            // A null result means the provider found no framework, and it is reported separately
            // from a version that is too old.
            if (installedVersion == null)
            {
                _logger.Info(".NET Framework is not installed");
                return PackageState.NotInstalled();
            }

            _logger.Info($"Detected .NET Framework version: {installedVersion}");

            // System.Version compares component by component. For example, an installed 4.7.2
            // against a minimum of 4.8 is lower, so it is treated as not installed.
            if (installedVersion < _dotNetDetectionInfo.MinimumVersion)
            {
                _logger.Info($"A .NET Framework is installed, but not the required minimum version of {_dotNetDetectionInfo.MinimumVersion}");
                return PackageState.NotInstalled();
            }

            _logger.Info($".NET Framework {_dotNetDetectionInfo.MinimumVersion} is detected as installed");
            // A version equal to the minimum also reaches this line.
            return PackageState.Installed(null);
        }
    }
}
