/*
 * Contract for listing the packages from deployment info that take part in migration.
 */
#region

using System.Collections.Generic;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;

#endregion

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Migration
{
    public interface IMigrationPackageInfoProvider
    {
        IEnumerable<PackageInfo> GetPackages();
    }
}
