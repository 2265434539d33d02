/*
 * Imports the connect client settings, and RunImport gives no result back.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Migration.ConnectClient.Utils
{
    public interface IConnectClientSettingsImporter
    {
        void RunImport();
    }
}
