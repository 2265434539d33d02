/*
 * Supplies the package lists that the migration works with: the set that installs Avirast, the
 * migration, enable-features and health-check tools, the protection SDK, and the legacy packages
 * already installed. Each call returns an ICollection, so a list can hold several packages.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Migration.Avirast.PackageInfoCreators
{
    using System.Collections.Generic;
    using Engine.Configuration;

    public interface IAvirastMigrationPackagesProvider
    {
        ICollection<PackageInfo> GetPackagesToInstallAvirast();
        
        ICollection<PackageInfo> GetMigrationTools();
        
        ICollection<PackageInfo> GetEnableFeaturesTool();

        ICollection<PackageInfo> GetHealthCheckTool();

        ICollection<PackageInfo> GetProtectionSdkPackage();

        ICollection<PackageInfo> GetInstalledLegacyDalrotiaPackages();
    }
}
