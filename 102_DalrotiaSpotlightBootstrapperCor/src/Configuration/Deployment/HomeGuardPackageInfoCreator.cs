/*
 * Describes the homeguard package for the deployment engine. Create ignores its environment and
 * run-mode arguments and returns only detection data and a silent MSI uninstall, with no download
 * or install settings. The export attribute adds it alongside other IPackageInfoCreator
 * registrations.
 */
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.Legacy;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using DryIocAttributes;
using System;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment
{
    [ExportEx(typeof(IPackageInfoCreator), IfAlreadyExported.AppendNotKeyed)]
    public class HomeGuardPackageInfoCreator : IPackageInfoCreator
    {
        public PackageInfo Create(BackendEnvironment environment, RunMode runMode)
        {
            // In Replace mode, /qn is used instead of the uninstall arguments that would otherwise
            // apply, not added to them.
            var result = new ApplicationPackageInfo
            {
                PackageId = "homeguard",
                DetectionInfo = HomeGuardDetector.DetectionInfo,
                UninstallInfo = new UninstallInfo()
                {
                    Arguments = "/qn",
                    ArgumentsMode = UninstallInfo.ArgumentsAppendMode.Replace,
                    AverageDuration = TimeSpan.FromSeconds(30),
                    InstallerType = InstallerType.Msi
                }
            };
            return result;
        }
    }
}
