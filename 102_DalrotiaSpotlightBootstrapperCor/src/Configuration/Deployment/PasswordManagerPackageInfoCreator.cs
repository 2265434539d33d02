/*
 * Describes one browser-extension package, with package id "passwordmanager", for the
 * bootstrapper's package info creators.
 */
using DryIocAttributes;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment
{
    /// <summary>
    /// AppendNotKeyed adds this creator beside any other unkeyed IPackageInfoCreator exports
    /// instead of failing or replacing them.
    /// </summary>
    [ExportEx(typeof(IPackageInfoCreator), IfAlreadyExported.AppendNotKeyed)]
    public class PasswordManagerPackageInfoCreator : IPackageInfoCreator
    {
        public PackageInfo Create(BackendEnvironment environment, Core.Helper.RunMode runMode)
        {
            // Each call builds a new instance, and detection uses the same extension id as
            // ExtensionId.
            return new ExtensionPackageInfo
            {
                ExtensionId = "caljgklbbfbcjjanaijlacgncafpegll",
                PackageId = "passwordmanager",
                DetectionInfo = new ChromeBrowserExtensionDetectionInfo("caljgklbbfbcjjanaijlacgncafpegll"),
                WhenInstalled = DeployAction.ActivateAndOffer
            };
        }
    }
}
