/*
 * Returns the collection of packages to uninstall during a rollback.
 */
using System.Collections.Generic;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageProviders
{
    public interface IRollbackPackagesProvider
    {
        ICollection<PackageInfo> GetPackagesToUninstall();
    }
}
