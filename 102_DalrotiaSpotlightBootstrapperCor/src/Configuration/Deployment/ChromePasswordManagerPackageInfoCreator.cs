/*
 * Builds the deployment description of the "passwordmanager.chrome" extension package, one of the
 * IPackageInfoCreator implementations exported through DryIoc; the environment and run mode
 * arguments are not used, so every call returns a new object with identical values.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment
{
    [DryIocAttributes.ExportEx(typeof(IPackageInfoCreator))]
    public class ChromePasswordManagerPackageInfoCreator : IPackageInfoCreator
    {
        public PackageInfo Create(BackendEnvironment environment, RunMode runMode)
        {
            // One local id feeds both the detection info and ExtensionId, keeping detection and
            // installation pointed at the same extension.
            string extensionId = "caljgklbbfbcjjanaijlacgncafpegll";
            return new ExtensionPackageInfo()
            {
                PackageId = "passwordmanager.chrome",
                DetectionInfo = new BrowserExtensionDetectionInfo(extensionId, Browser.Chrome),
                Browser = Browser.Chrome,
                ExtensionId = extensionId,
                WhenInstalled = DeployAction.Install,
                RepairType = RepairType.NotSupportedInteractive
            };
        }
    }
}
