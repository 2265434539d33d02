/*
 * Returns two separate collections for a repair: the packages to uninstall and the packages to
 * repair.
 */
using System.Collections.Generic;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageProviders
{
    public interface IRepairPackagesProvider
    {
        ICollection<PackageInfo> GetPackagesToUninstall();
        ICollection<PackageInfo> GetPackagesToRepair();
    }
}
