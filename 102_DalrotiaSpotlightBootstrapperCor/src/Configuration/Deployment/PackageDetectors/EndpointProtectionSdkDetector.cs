/*
 * Detects an SDK in one of two ways: an uninstall registry entry whose InstallLocation ends in the
 * company folder, the SDK folder and a trailing backslash, or an existing service reported by the
 * injected endpoint protection service. IsInstalled tries the registry first. IsRegistryKeyPresent
 * exposes the registry check on its own for callers that need only that.
 */
using System.Text.RegularExpressions;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageInfoCreators;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Detection;
using DryIocAttributes;
using Microsoft.Win32;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageDetectors
{
    [ExportEx(typeof(IEndpointProtectionSdkDetector))]
    public class EndpointProtectionSdkDetector : IEndpointProtectionSdkDetector
    {
        private readonly IDetector _detector;
        private readonly IEndpointProtectionService _endpointProtectionService;

        public EndpointProtectionSdkDetector(IDetector detector, IEndpointProtectionService endpointProtectionService)
        {
            _detector = detector;
            _endpointProtectionService = endpointProtectionService;
        }

        /// <summary>
        /// Unlike the pattern in AvirastDetector, this one requires the trailing backslash, so a
        /// location without it does not match. ProductDefinitions.CompanyName is interpolated
        /// directly into the regular expression.
        /// </summary>
        public static DetectionInfo DetectionInfo 
            => new UninstallKeyDetectionInfo(
                RegistryHive.LocalMachine, 
                "InstallLocation",
                new Regex($@".*\\{ProductDefinitions.CompanyName}\\Endpoint Protection SDK\\$"));

        public bool IsInstalled()
        {
            // The service is queried only when the registry entry is absent.
            return IsRegistryKeyPresent() || _endpointProtectionService.Exists;
        }

        public bool IsRegistryKeyPresent()
        {
            return _detector.Detect(DetectionInfo).IsInstalled;
        }
    }
}
