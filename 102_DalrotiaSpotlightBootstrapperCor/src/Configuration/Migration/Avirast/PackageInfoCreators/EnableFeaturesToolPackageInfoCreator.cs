/*
 * Runs the shared migration tool with its EnableFeatures action as the optional package
 * migration-tool-enable-features. It logs to the enable-features log path, which is read once at
 * construction. The download, the argument layout and the exit-code recording come from the base
 * class.
 */
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Migration.Avirast.PackageInfoCreators
{
    [ExportEx(typeof(IEnableFeaturesToolPackageInfoCreator))]
    internal sealed class EnableFeaturesToolPackageInfoCreator : MigrationToolPackageInfoCreator, IEnableFeaturesToolPackageInfoCreator
    {
        public EnableFeaturesToolPackageInfoCreator(IBootstrapperRegistry bootstrapperRegistry, IAvirastMigrationLogs avirastMigrationLogs,
                                                    ISettingsMigrationToolInfo settingsMigrationToolInfo)
            : base("migration-tool-enable-features", "EnableFeatures", true, avirastMigrationLogs.EnableFeaturesLogFilePath,
                   bootstrapperRegistry, avirastMigrationLogs, settingsMigrationToolInfo)
        {
        }
    }
}
