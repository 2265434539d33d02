/*
 * Runs the shared migration tool with its HealthCheck action under the id
 * migration-tool-health-check, with its own log path. Unlike the enable-features and settings
 * variants, it passes optional as false.
 */
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Migration.Avirast.PackageInfoCreators
{
    [ExportEx(typeof(IHealthCheckToolPackageInfoCreator))]
    internal sealed class HealthCheckToolPackageInfoCreator : MigrationToolPackageInfoCreator, IHealthCheckToolPackageInfoCreator
    {
        public HealthCheckToolPackageInfoCreator(IBootstrapperRegistry bootstrapperRegistry, IAvirastMigrationLogs avirastMigrationLogs,
                                                 ISettingsMigrationToolInfo settingsMigrationToolInfo)
            : base("migration-tool-health-check", "HealthCheck", false, avirastMigrationLogs.HealthCheckLogFilePath,
                   bootstrapperRegistry, avirastMigrationLogs, settingsMigrationToolInfo)
        {
        }
    }
}
