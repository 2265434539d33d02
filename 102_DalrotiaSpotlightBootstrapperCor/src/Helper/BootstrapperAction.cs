/*
 * The bootstrapper's actions, numbered 0 to 18 in declared order, so Unspecified is 18. The
 * aliases at the end add names without adding values: AvirastMigration is 8, the same as
 * PerformAvirastMigration.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    public enum BootstrapperAction
    {
        Install,
        Uninstall,
        Repair,
        RegisterUninstaller,
        PerformMigration,
        Update,
        RegisterFallbackUpdater,
        RemoveFallbackUpdater,
        PerformAvirastMigration,
        CleanupAvirastMigration,
        OpenAvirastInstaller,
        BeginInstall,
        BeginRepair,
        Default,
        MigrateDalrotiaPm,
        MigrationFromAvirast,
        Restructuring,
        Setup,
        Unspecified,
        // The Avirast migration services' names for the two actions that Action= gives.
        AvirastMigration = PerformAvirastMigration,
        /// <summary>
        /// Shares value 9 with CleanupAvirastMigration, so both names stand for the same member.
        /// </summary>
        CleanupDalrotiaMigration = CleanupAvirastMigration,
    }
}
