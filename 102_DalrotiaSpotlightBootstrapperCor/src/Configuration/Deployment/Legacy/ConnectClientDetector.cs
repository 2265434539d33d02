/*
 * Reports whether a Launcher install is present by passing its detection rule to the injected
 * detector on each IsInstalled call, with no caching.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Detection;
using DryIoc;
using Microsoft.Win32;
using System.Text.RegularExpressions;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.Legacy
{
    [ExportEx(typeof(IConnectClientDetector))]
    public class ConnectClientDetector : IConnectClientDetector
    {
        private readonly IDetector _detector;

        public ConnectClientDetector(IDetector detector)
        {
            _detector = detector;
        }

        /// <summary>
        /// Each read creates a new rule. The InstallLocation must end with Launcher plus a trailing
        /// backslash, so a path without that backslash is not matched.
        /// </summary>
        public static DetectionInfo DetectionInfo => new UninstallKeyDetectionInfo(
            RegistryHive.LocalMachine,
            "InstallLocation",
            new Regex(@".*\\Dalrotia\\Launcher\\$")
        );

        public bool IsInstalled()
        {
            return _detector.Detect(DetectionInfo).IsInstalled;
        }
    }
}
