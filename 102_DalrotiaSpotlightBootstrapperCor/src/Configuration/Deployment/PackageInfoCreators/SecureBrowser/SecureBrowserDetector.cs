/*
 * Reports whether any of several secure browsers is installed by having the injected IDetector
 * evaluate a static uninstall-key description.
 */
using System.Text.RegularExpressions;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Detection;
using DryIocAttributes;
using Microsoft.Win32;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageInfoCreators.SecureBrowser
{
    [ExportEx(typeof(ISecureBrowserDetector))]
    public class SecureBrowserDetector : ISecureBrowserDetector
    {
        private readonly IDetector _detector;

        public SecureBrowserDetector(IDetector detector)
        {
            _detector = detector;
        }

        /// <summary>
        /// Searches both the machine and the current-user hives. The name pattern is
        /// case-insensitive and matches any of five vendor names followed by " Secure Browser". The
        /// condition pairs the UninstallString value with ".*", which accepts any text.
        /// </summary>
        public static DetectionInfo DetectionInfo => new UninstallKeyDetectionInfo(
            new[] { RegistryHive.LocalMachine, RegistryHive.CurrentUser },
            new Regex("(Dalrotia|Avast|AVG|Norton|Piriform) Secure Browser", RegexOptions.IgnoreCase),
            new UninstallKeyDetectionInfo.RegistryValueCondition("UninstallString", new Regex(".*")));

        public bool IsInstalled()
        {
            return _detector.Detect(DetectionInfo).IsInstalled;
        }
    }
}
