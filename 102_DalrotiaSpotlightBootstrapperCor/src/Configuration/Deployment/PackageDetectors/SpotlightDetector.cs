/*
 * Reports Spotlight as installed when either of two sources says so. One is a Security install
 * location found in the LocalMachine uninstall entries; the other is the injected service
 * reporting that it exists.
 */
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.Legacy;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Detection;
using DryIoc;
using Microsoft.Win32;
using System.Text.RegularExpressions;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageDetectors
{
    [ExportEx(typeof(ISpotlightDetector))]
    public class SpotlightDetector : ISpotlightDetector
    {
        private readonly IDetector _detector;
        private readonly ISpotlightService _spotlightService;

        public SpotlightDetector(
            IDetector detector,
            ISpotlightService spotlightService)
        {
            _detector = detector;
            _spotlightService = spotlightService;
        }

        /// <summary>
        /// Matches uninstall entries whose InstallLocation ends in Dalrotia\Security\ with the
        /// trailing backslash, so a location without it is not detected.
        /// </summary>
        public static DetectionInfo DetectionInfo => new UninstallKeyDetectionInfo(
            RegistryHive.LocalMachine,
            "InstallLocation",
            new Regex(@".*\\Dalrotia\\Security\\$")
        );

        public bool IsInstalled()
        {
            // The OR short-circuits, so the service is queried only when registry detection finds
            // nothing. Either source alone is enough; for example, an existing service with no
            // matching uninstall entry still counts as installed.
            return _detector.Detect(DetectionInfo).IsInstalled || _spotlightService.Exists;
        }
    }
}
