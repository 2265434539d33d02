/*
 * Gives the log locations of each migration tool and returns a MigrationToolErrorResult for a
 * MigrationComponent.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Migration.Avirast
{
    public interface IAvirastMigrationLogs
    {
        MigrationToolErrorResult GetErrorsFor(MigrationComponent component);

        string QuarantineLogFilePath { get; }
        
        string SettingsLogFilePath { get; }
        
        string EnableFeaturesLogFilePath { get; }
        
        string HealthCheckLogFilePath { get; }
        
        /// <summary>
        /// A directory, unlike the other members, which each name a single log file.
        /// </summary>
        string ActionsLibraryLogFileDir { get; }
    }
}
