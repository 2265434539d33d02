/*
 * Reports whether one of the older antivirus products is installed by matching the DisplayName of
 * LocalMachine uninstall entries. EndpointProtectionPrecondition reads it and fails when such a
 * product is found.
 */
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.Legacy;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Detection;
using DryIoc;
using Microsoft.Win32;
using System.Text.RegularExpressions;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.Legacy
{
    [ExportEx(typeof(ILegacyAVDetector))]
    public class LegacyAVDetector : ILegacyAVDetector
    {
        private readonly IDetector _detector;

        public LegacyAVDetector(IDetector detector)
        {
            _detector = detector;
        }

        /// <summary>
        /// The pattern is anchored at both ends and case-sensitive, so the display name must be
        /// exactly one of four names. Any extra text, such as a version, prevents a match.
        /// </summary>
        public static DetectionInfo DetectionInfo => new UninstallKeyDetectionInfo(
            RegistryHive.LocalMachine,
            "DisplayName",
            new Regex(@"^(Dalrotia (Free Antivirus|Professional Security|Antivirus)|Antivirus Pro)$")
        );

        public bool IsInstalled()
        {
            return _detector.Detect(DetectionInfo).IsInstalled;
        }
    }
}
