/*
 * Selects the migration packages from the current deployment info. Only packages whose PackageId
 * is "connect" or "homeguard" are kept.
 */
#region

using System.Collections.Generic;
using System.Linq;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using DryIocAttributes;

#endregion

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Migration
{
    [ExportEx(typeof(IMigrationPackageInfoProvider), IfAlreadyExported.AppendNotKeyed)]
    public class MigrationPackageInfoProvider : IMigrationPackageInfoProvider
    {
        private readonly IDeploymentInfoCreator _deploymentInfoCreator;
        private readonly string[] _migrationPackageIds = { "connect", "homeguard" };

        public MigrationPackageInfoProvider(IDeploymentInfoCreator deploymentInfoCreator)
        {
            _deploymentInfoCreator = deploymentInfoCreator;
        }

        public IEnumerable<PackageInfo> GetPackages()
        {
            // The inner join keeps the deployment-info order and compares IDs with case-sensitive
            // string equality. Duplicate entries come through once each, and absent IDs yield
            // nothing. Deployment info is created on every call, but the join runs lazily.
            return _deploymentInfoCreator.CreateDeploymentInfo().PackageInfos.Join(_migrationPackageIds,
                info => info.PackageId,
                id => id, (info, _) => info
            );
        }
    }
}
