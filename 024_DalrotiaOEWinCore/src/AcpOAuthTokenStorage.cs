/*
 * Saves an OAuth access and refresh token pair as two named application properties in the injected
 * DataStorage, and later rebuilds or removes the pair using the same two keys.
 */
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.WinCore
{
    public class AcpOAuthTokenStorage : IAcpOAuthTokenStorage
    {
        private readonly DataStorage dataStorage;

        public AcpOAuthTokenStorage(DataStorage dataStorage)
        {
            this.dataStorage = dataStorage;
        }

        public void SaveToken(AcpOAuthToken acpOAuthToken)
        {
            // These keys must match the ones read in LoadToken and removed in DeleteToken.
            dataStorage.SetApplicationProperty("oAuthAccessToken", acpOAuthToken.AccessToken);
            dataStorage.SetApplicationProperty("oAuthRefreshToken", acpOAuthToken.RefreshToken);
        }

        public AcpOAuthToken LoadToken()
        {
            var accessToken = dataStorage.GetApplicationProperty("oAuthAccessToken");
            // A missing or empty access token counts as no token, so null is returned even if a
            // refresh token is still stored. The refresh token is read without any check.
            if (string.IsNullOrEmpty(accessToken)) return null;
            var refreshToken = dataStorage.GetApplicationProperty("oAuthRefreshToken");

            return new AcpOAuthToken { AccessToken = accessToken, RefreshToken = refreshToken };
        }

        public void DeleteToken()
        {
            dataStorage.DeleteApplicationProperty("oAuthAccessToken");
            dataStorage.DeleteApplicationProperty("oAuthRefreshToken");
        }
    }
}
