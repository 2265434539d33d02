/*
 * Has the same shape as the password manager creator, but for the "safeshopping.chrome" package.
 * Neither argument to Create is used, so every call returns an equal description.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageInfoCreators {
    [ExportEx(typeof(IPackageInfoCreator))]
    public class ChromeSafeShoppingPackageInfoCreator : IPackageInfoCreator {
        public PackageInfo Create(BackendEnvironment environment, RunMode runMode) {
            // The extension id appears twice, once as ExtensionId and once in the detection info,
            // so change both together.
            var applicationPackageInfo = new ExtensionPackageInfo {
                PackageId = "safeshopping.chrome",
                Browser = Browser.Chrome,
                ExtensionId = "ccbpbkebodcjkknkfkpmfeciinhidaeh",
                DetectionInfo = new BrowserExtensionDetectionInfo("ccbpbkebodcjkknkfkpmfeciinhidaeh", Browser.Chrome),
                WhenInstalled = DeployAction.Skip,
                RepairType = RepairType.Reinstall
            };

            return applicationPackageInfo;
        }
    }
}
