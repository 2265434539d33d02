using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageFilters;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Migration.Avirast.PackageInfoCreators
{
    /// <summary>
    /// Skips its package once any value is stored under "settings-migration-tool". An absent entry
    /// reads as empty and allows the run.
    /// </summary>
    [ExportEx(typeof(IPackageFilter))]
    internal sealed class SettingsMigrationPackageFilter : IPackageFilter
    {
        private readonly IBootstrapperRegistry _bootstrapperRegistry;

        public SettingsMigrationPackageFilter(IBootstrapperRegistry bootstrapperRegistry)
        {
            _bootstrapperRegistry = bootstrapperRegistry;
        }

        public string PackageId { get; } = "settings-migration-tool";

        public bool ShouldSkip(PackageInfo packageInfo)
        {
            return !string.IsNullOrEmpty(_bootstrapperRegistry.Read(PackageId, string.Empty));
        }
    }
}
