/*
 * Four queries returning package collections: all packages, those applicable for deployment, those
 * matching the given ids, and those installed.
 */
using System.Collections.Generic;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageProviders
{
    public interface IPackagesProvider
    {
        ICollection<PackageInfo> GetAll();
        ICollection<PackageInfo> GetApplicableForDeployment();
        ICollection<PackageInfo> GetForIds( IEnumerable<string> packageIds );
        ICollection<PackageInfo> GetInstalled();
    }
}
