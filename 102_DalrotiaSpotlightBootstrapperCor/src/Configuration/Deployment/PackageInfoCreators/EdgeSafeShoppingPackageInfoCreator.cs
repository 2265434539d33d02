/*
 * Describes the Edge browser extension package "safeshopping.edge" for the deployment engine,
 * which picks up this creator through its IPackageInfoCreator export. The result is the same for
 * every backend environment and run mode.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageDetectors;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageInfoCreators
{
    /// <summary>
    /// Detection reuses the ExtensionId literal, so both values must change together or detection
    /// would look for a different extension than the one described.
    /// </summary>
    [ExportEx(typeof(IPackageInfoCreator))]
    public class EdgeSafeShoppingPackageInfoCreator : IPackageInfoCreator
    {
        public PackageInfo Create(BackendEnvironment environment, RunMode runMode)
        {
            return new ExtensionPackageInfo
            {
                PackageId = "safeshopping.edge",
                Browser = Browser.Edge,
                ExtensionId = "caiblelclndcckfafdaggpephhgfpoip",
                DetectionInfo = new BrowserExtensionDetectionInfo("caiblelclndcckfafdaggpephhgfpoip", Browser.Edge),
                WhenInstalled = DeployAction.Skip,
                RepairType = RepairType.Full,
            };
        }
    }
}
