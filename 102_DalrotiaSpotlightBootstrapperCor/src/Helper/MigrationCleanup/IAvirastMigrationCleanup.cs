/*
 * Creates and removes the cleanup fallback for the Avirast migration, and removes product hints.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper.MigrationCleanup
{
    public interface IAvirastMigrationCleanup
    {
        void CreateCleanupFallback();

        void RemoveCleanupFallback();

        void RemoveProductHints();
    }
}
