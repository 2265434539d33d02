/*
 * Returns, as separate collections, the outdated packages and the packages to uninstall during an
 * update.
 */
using System.Collections.Generic;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageProviders
{
    public interface IUpdatePackagesProvider
    {
        ICollection<PackageInfo> GetOutdatedPackages();
        ICollection<PackageInfo> GetPackagesToUninstall();
    }
}
