/*
 * Describes the password manager extension for Browser.Chrome as a package: detection looks for
 * the same extension id in that browser, an existing install is skipped, and a repair means
 * reinstalling.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageInfoCreators {
    [ExportEx(typeof(IPackageInfoCreator))]
    public class ChromePasswordManagerPackageInfoCreator : IPackageInfoCreator {
        public PackageInfo Create(BackendEnvironment environment, RunMode runMode) {
            // ExtensionId and the id in the detection info must stay identical, or detection would
            // check a different extension than the one deployed.
            var applicationPackageInfo = new ExtensionPackageInfo {
                PackageId = "passwordmanager.chrome",
                Browser = Browser.Chrome,
                ExtensionId = "caljgklbbfbcjjanaijlacgncafpegll",
                DetectionInfo = new BrowserExtensionDetectionInfo("caljgklbbfbcjjanaijlacgncafpegll", Browser.Chrome),
                WhenInstalled = DeployAction.Skip,
                RepairType = RepairType.Reinstall
            };

            return applicationPackageInfo;
        }
    }
}
