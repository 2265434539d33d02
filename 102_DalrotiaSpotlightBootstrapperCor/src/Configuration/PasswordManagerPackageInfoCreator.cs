/*
 * Describes the password manager as a browser extension package that has no download or install
 * details and is skipped when detected.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration
{
    [ExportEx(typeof(IPackageInfoCreator))]
    public class PasswordManagerPackageInfoCreator : IPackageInfoCreator
    {
        public int Order
        {
            get { return 8; }
        }

        public PackageInfo Create(BackendEnvironment environment)
        {
            // The same extension id is used for ExtensionId and for the detection info. Changing
            // one without the other would make detection look for a different extension than the
            // one named.
            return new ExtensionPackageInfo
            {
                PackageId = "passwordmanager",
                ExtensionId = "caljgklbbfbcjjanaijlacgncafpegll",
                DetectionInfo = new ChromeBrowserExtensionDetectionInfo("caljgklbbfbcjjanaijlacgncafpegll"),
                WhenInstalled = DeployAction.Skip
            };
        }
    }
}
