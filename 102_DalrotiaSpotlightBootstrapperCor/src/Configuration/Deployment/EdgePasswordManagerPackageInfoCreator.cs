/*
 * Describes a browser extension as an extension package. Its extension id and detection id are the
 * same literal written twice, so both must change together. When installed nothing is done and
 * there is no repair. Both arguments are ignored, so every call returns an equivalent new object.
 */
using DryIocAttributes;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment
{
    [ExportEx(typeof(IPackageInfoCreator))]
    public class EdgePasswordManagerPackageInfoCreator : IPackageInfoCreator
    {
        public PackageInfo Create(BackendEnvironment environment, RunMode runMode)
        {
            return new ExtensionPackageInfo
            {
                Browser = Browser.Edge,
                ExtensionId = "emgfgdclgfeldebanedpihppahgngnle",
                PackageId = "passwordmanager.edge",
                DetectionInfo = new BrowserExtensionDetectionInfo("emgfgdclgfeldebanedpihppahgngnle", Browser.Edge),
                WhenInstalled = DeployAction.AlwaysDoNothing,
                RepairType = RepairType.None,
            };
        }
    }
}
