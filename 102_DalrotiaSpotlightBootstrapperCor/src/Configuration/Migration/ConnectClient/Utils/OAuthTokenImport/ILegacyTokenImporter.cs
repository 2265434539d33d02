/*
 * Imports the legacy OAuth token, and RunImport gives no result back.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Migration.ConnectClient.Utils.OAuthTokenImport
{
    public interface ILegacyTokenImporter
    {
        void RunImport();
    }
}
