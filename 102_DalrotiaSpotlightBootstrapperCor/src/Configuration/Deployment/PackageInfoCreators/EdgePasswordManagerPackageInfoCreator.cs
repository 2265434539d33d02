using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageInfoCreators {
    /// <summary>
    /// Edge uses its own extension ID for the same product, so this ID differs from the Chrome one;
    /// keep ExtensionId and the detection ID identical.
    /// </summary>
    [ExportEx(typeof(IPackageInfoCreator))]
    public class EdgePasswordManagerPackageInfoCreator : IPackageInfoCreator {
        public PackageInfo Create(BackendEnvironment environment, RunMode runMode) {
            var applicationPackageInfo = new ExtensionPackageInfo {
                PackageId = "passwordmanager.edge",
                Browser = Browser.Edge,
                ExtensionId = "emgfgdclgfeldebanedpihppahgngnle",
                DetectionInfo = new BrowserExtensionDetectionInfo("emgfgdclgfeldebanedpihppahgngnle", Browser.Edge),
                WhenInstalled = DeployAction.Skip,
                RepairType = RepairType.Reinstall
            };

            return applicationPackageInfo;
        }
    }
}
