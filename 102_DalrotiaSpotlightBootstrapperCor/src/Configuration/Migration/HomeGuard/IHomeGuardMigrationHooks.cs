/*
 * Contract for the HomeGuard migration: an applicability check and a start callback.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Migration.HomeGuard
{
    public interface IHomeGuardMigrationHooks
    {
        bool CanExecute();
        void OnStarting();
    }
}
