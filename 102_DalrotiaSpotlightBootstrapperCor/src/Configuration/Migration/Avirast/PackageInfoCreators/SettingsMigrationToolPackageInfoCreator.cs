/*
 * Runs the shared migration tool with its MigrateSettings action as the optional package
 * migration-tool-settings. Its post-install step writes the exit code under that id, and
 * SettingsMigrationPackageFilter checks that entry to skip the package on later runs.
 */
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Migration.Avirast.PackageInfoCreators
{
    [ExportEx(typeof(IMigrationToolPackageInfoCreator))]
    internal sealed class SettingsMigrationToolPackageInfoCreator : MigrationToolPackageInfoCreator, IMigrationToolPackageInfoCreator
    {
        public SettingsMigrationToolPackageInfoCreator(IBootstrapperRegistry bootstrapperRegistry, IAvirastMigrationLogs avirastMigrationLogs,
                                                       ISettingsMigrationToolInfo settingsMigrationToolInfo)
            : base("migration-tool-settings", "MigrateSettings", true, avirastMigrationLogs.SettingsLogFilePath, bootstrapperRegistry,
                   avirastMigrationLogs, settingsMigrationToolInfo)
        {
        }
    }
}
