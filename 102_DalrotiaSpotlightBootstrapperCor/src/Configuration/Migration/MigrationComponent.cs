/*
 * Names the migration components, numbered 0 to 5.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Migration
{
    public enum MigrationComponent
    {
        Quarantine,
        Settings,
        EnableFeatures,
        HealthCheck,
        ActionsLibrary,
        ProduceStatisticsTool,
        /// <summary>
        /// Tool aliases share values with the base names: Quarantine is 0, Settings is 1 and
        /// HealthCheck is 3.
        /// </summary>
        QuarantineMigrationTool = Quarantine,
        SettingsMigrationTool = Settings,
        HealthCheckTool = HealthCheck
    }
}
