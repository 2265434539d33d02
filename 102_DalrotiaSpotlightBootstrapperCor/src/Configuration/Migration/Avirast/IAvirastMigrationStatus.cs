/*
 * A read-write flag that callers set and clear to tell whether the migration is running.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Migration.Avirast
{
    public interface IAvirastMigrationStatus
    {
        bool IsRunning { get; set; }
    }
}
