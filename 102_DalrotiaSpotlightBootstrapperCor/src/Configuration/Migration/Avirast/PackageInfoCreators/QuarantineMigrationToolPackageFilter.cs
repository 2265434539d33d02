/*
 * Skips the quarantine migration package once the registry holds any value under its id, which the
 * quarantine tool's post-install step writes as its exit code. An absent entry reads as the empty
 * default and lets the package run. The id must match the creator's.
 */
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageFilters;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Migration.Avirast.PackageInfoCreators
{
    [ExportEx(typeof(IPackageFilter))]
    internal sealed class QuarantineMigrationToolPackageFilter : IPackageFilter
    {
        private readonly IBootstrapperRegistry _bootstrapperRegistry;

        public QuarantineMigrationToolPackageFilter(IBootstrapperRegistry bootstrapperRegistry)
        {
            _bootstrapperRegistry = bootstrapperRegistry;
        }

        public string PackageId { get; } = "quarantine-migration-tool";

        public bool ShouldSkip(PackageInfo packageInfo)
        {
            return !string.IsNullOrEmpty(_bootstrapperRegistry.Read(PackageId, string.Empty));
        }
    }
}
