/*
 * Reads the legacy OAuth token and returns it in an OAuthTokenContainer.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Migration.ConnectClient.Utils.OAuthTokenImport
{
    public interface ILegacyTokenLoader
    {
        OAuthTokenContainer GetLegacyToken();
    }
}
