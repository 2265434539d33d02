/*
 * Describes the HomeGuard package only for detection and removal: it carries detection info from
 * the legacy detector and MSI uninstall settings, with no download or install info.
 */
using System;
using Dalrotia.Spotlight.Bootstrapper.Engine;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageDetectors;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageInfoCreators
{
    [ExportEx(typeof(IPackageInfoCreator))]
    public class HomeGuardPackageInfoCreator : IPackageInfoCreator
    {
        public PackageInfo Create(BackendEnvironment environment, RunMode runMode)
        {
            // The msiexec /qn switch is appended after the uninstaller's own command, for a quiet
            // removal expected to take about 30 seconds.
            return new ApplicationPackageInfo
            {
                PackageId = "homeguard",
                DetectionInfo = Legacy.HomeGuardDetector.DetectionInfo,
                UninstallInfo = new UninstallInfo
                {
                    Arguments = "/qn",
                    ArgumentsMode = UninstallInfo.ArgumentsAppendMode.Append,
                    AverageDuration = TimeSpan.FromSeconds(30),
                    InstallerType = InstallerType.Msi
                }
            };
        }
    }
}
