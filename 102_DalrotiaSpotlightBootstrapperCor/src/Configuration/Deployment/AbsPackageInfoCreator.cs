/*
 * Builds the deployment description of the Chrome extension package with id "abs", exported
 * through DryIoc as one of the IPackageInfoCreator implementations; Create ignores its environment
 * and run mode arguments, so each call returns a new object with the same values.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment
{
    [DryIocAttributes.ExportEx(typeof(IPackageInfoCreator))]
    public class AbsPackageInfoCreator : IPackageInfoCreator
    {
        /// <summary>
        /// The same id feeds both the detection info and ExtensionId, so the extension that is
        /// checked for is the one that gets installed.
        /// </summary>
        private static string _extensionId = "flliilndjeohchalpbbcdekjklbdgfkk";

        public PackageInfo Create(BackendEnvironment environment, RunMode runMode)
        {
            return new ExtensionPackageInfo
            {
                PackageId = "abs",
                DetectionInfo = new BrowserExtensionDetectionInfo(_extensionId, Browser.Chrome),
                Browser = Browser.Chrome,
                ExtensionId = _extensionId,
                WhenInstalled = DeployAction.Install,
                RepairType = RepairType.NotSupportedInteractive
            };
        }
    }
}
