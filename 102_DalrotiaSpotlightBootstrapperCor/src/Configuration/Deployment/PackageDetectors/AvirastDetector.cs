/*
 * Reports whether a product is present by matching a machine-wide uninstall registry entry, and
 * combines that with a recorded installation outcome. The injected IDetector evaluates the static
 * DetectionInfo. The installation-state object is consulted only when the registry check succeeds.
 */
using System.Text.RegularExpressions;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Migration.Avirast;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Detection;
using DryIocAttributes;
using Microsoft.Win32;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageDetectors
{
    [ExportEx(typeof(IAvirastDetector))]
    public class AvirastDetector : IAvirastDetector
    {
        private readonly IDetector _detector;
        private readonly IAvirastInstallationState _avirastInstallationState;

        public AvirastDetector(IDetector detector, IAvirastInstallationState avirastInstallationState)
        {
            _detector = detector;
            _avirastInstallationState = avirastInstallationState;
        }

        /// <summary>
        /// Matches a machine-wide uninstall entry whose InstallLocation ends in "\Dalrotia\Suite",
        /// with no trailing backslash allowed.
        /// </summary>
        public static DetectionInfo DetectionInfo => new UninstallKeyDetectionInfo(
            RegistryHive.LocalMachine,
            "InstallLocation",
            new Regex(@".*\\Dalrotia\\Suite$"));

        public bool IsInstalled()
        {
            return _detector.Detect(DetectionInfo).IsInstalled;
        }

        /// <summary>
        /// Both conditions must hold for true. Because &amp;&amp; short-circuits,
        /// IsLastInstallationSuccessful is never called when the registry entry is absent, so a
        /// stale success record cannot make this true on its own.
        /// </summary>
        public bool WasSuccessfullyInstalledDuringMigration()
        {
            return IsInstalled() && _avirastInstallationState.IsLastInstallationSuccessful();
        }
    }
}
