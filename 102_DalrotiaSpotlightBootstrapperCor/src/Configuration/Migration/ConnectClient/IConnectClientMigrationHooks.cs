/*
 * Contract for the connect client migration: an applicability check plus start and completion
 * callbacks.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Migration.ConnectClient
{
    public interface IConnectClientMigrationHooks
    {
        bool CanExecute();
        void OnStarting();
        void OnCompleted();
    }
}
