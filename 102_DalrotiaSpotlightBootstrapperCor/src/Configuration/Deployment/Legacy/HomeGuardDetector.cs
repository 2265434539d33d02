/*
 * Reports whether a Home Guard install exists by passing its detection rule to the injected
 * detector each time IsInstalled is called.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Detection;
using DryIoc;
using Microsoft.Win32;
using System.Text.RegularExpressions;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.Legacy
{
    [ExportEx(typeof(IHomeGuardDetector))]
    public class HomeGuardDetector : IHomeGuardDetector
    {
        private readonly IDetector _detector;

        public HomeGuardDetector(IDetector detector)
        {
            _detector = detector;
        }

        /// <summary>
        /// Unlike the Launcher and Security rules, this pattern ends right after Home Guard. An
        /// InstallLocation with a trailing backslash is therefore not matched.
        /// </summary>
        public static DetectionInfo DetectionInfo => new UninstallKeyDetectionInfo(
           RegistryHive.LocalMachine,
           "InstallLocation",
           new Regex(@".*\\Dalrotia\\Home Guard$")
         );

        public bool IsInstalled()
        {
            return _detector.Detect(DetectionInfo).IsInstalled;
        }
    }
}
