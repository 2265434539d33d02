/*
 * Describes one Chrome extension package for deployment, exported through DryIoc as an
 * IPackageInfoCreator.
 */
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment
{
    [ExportEx(typeof(IPackageInfoCreator))]
    public class SafeShoppingPackageInfoCreator : IPackageInfoCreator
    {
        /// <summary>
        /// Both arguments are ignored, so every environment and run mode gets an identical new
        /// object.
        /// </summary>
        public PackageInfo Create(BackendEnvironment environment, RunMode runMode)
        {
             var extensionPackageInfo = new ExtensionPackageInfo()
             {
                ExtensionId = "ccbpbkebodcjkknkfkpmfeciinhidaeh" };
            extensionPackageInfo.PackageId = "safeshopping";
           // Detection reuses the ExtensionId literal, so the two must change together.
           extensionPackageInfo.DetectionInfo = new ChromeBrowserExtensionDetectionInfo("ccbpbkebodcjkknkfkpmfeciinhidaeh");
            extensionPackageInfo.WhenInstalled = DeployAction.Skip;
         return extensionPackageInfo;
        }
    }
}
