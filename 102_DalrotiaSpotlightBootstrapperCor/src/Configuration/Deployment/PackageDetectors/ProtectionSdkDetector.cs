/*
 * Reports whether the Endpoint Protection SDK is present by handing an uninstall-key detection
 * description to the injected IDetector and returning that result's IsInstalled flag; ExportEx
 * registers the class under IProtectionSdkDetector.
 */
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Core.Tracking;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Detection;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using DryIoc.Attributes;
using Microsoft.Win32;
using System.Text.RegularExpressions;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageDetectors
{
    public interface IProtectionSdkDetector
    {
        bool IsInstalled();
    }

    [ExportEx(typeof(IProtectionSdkDetector))]
    public class ProtectionSdkDetector : IProtectionSdkDetector
    {
        private readonly IDetector _detector;

        public ProtectionSdkDetector(IDetector detector)
        {
            _detector = detector;
        }

        /// <summary>
        /// Expression-bodied, so each read builds a new description; the regex is anchored only at
        /// the start, so any DisplayName beginning with that text matches.
        /// </summary>
        public static DetectionInfo DetectionInfo => new UninstallKeyDetectionInfo(RegistryHive.LocalMachine, "DisplayName", new Regex("^Endpoint Protection SDK"));

        public bool IsInstalled()
        {
            return _detector.Detect(DetectionInfo).IsInstalled;
        }
    }
}
