/*
 * Describes the "safeshopping" Chrome browser extension package and is registered with DryIoc as
 * an IPackageInfoCreator export. It has no base class and no constructor dependencies, so the
 * environment argument does not change its output.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using DryIocAttributes;

using Microsoft.Win32;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration
{
    [ExportEx(typeof(IPackageInfoCreator))]
    public class SafeShoppingPackageInfoCreator : IPackageInfoCreator
    {
        public int Order
        {
            get
            {
                return 9;
            }
        }

        public PackageInfo Create(BackendEnvironment environment)
        {
            // One extension ID string is used twice, for detection and as ExtensionId, so a change
            // must update both.
            return new ExtensionPackageInfo()
            {
                PackageId = "safeshopping",
                DetectionInfo = new ChromeBrowserExtensionDetectionInfo("ccbpbkebodcjkknkfkpmfeciinhidaeh"),
                ExtensionId = "ccbpbkebodcjkknkfkpmfeciinhidaeh",
                WhenInstalled = DeployAction.NoDeployment,
            };
        }
    }
}
