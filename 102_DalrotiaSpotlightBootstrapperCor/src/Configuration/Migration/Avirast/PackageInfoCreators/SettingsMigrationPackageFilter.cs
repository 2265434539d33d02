using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageFilters;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Migration.Avirast.PackageInfoCreators
{
    /// <summary>
    /// Skips its package once any value is stored under "migration-tool-settings", the id under
    /// which the settings migration tool's post-install step writes its exit code. An absent entry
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

        public string PackageId { get; } = "migration-tool-settings";

        public bool ShouldSkip(PackageInfo packageInfo)
        {
            return !string.IsNullOrEmpty(_bootstrapperRegistry.Read(PackageId, string.Empty));
        }
    }
}
