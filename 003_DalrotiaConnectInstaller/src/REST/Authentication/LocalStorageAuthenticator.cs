/*
 * Authenticates with the stored refresh token through the OAuth base class. OnBeforeAuthenticate
 * captures the token and throws when it is missing or has an empty refresh token.
 * GetOAuthRequestData reads that captured token, so it relies on the hook having run first;
 * otherwise storedToken is null.
 */
namespace Dalrotia.Connect.Installer.REST.Authentication
{
    using RestSharp;

    /// <summary>
    /// Signs in again with the refresh token saved by an earlier run; fails when none is stored.
    /// </summary>
    public class LocalStorageAuthenticator : OAuthAuthenticator
    {
        private readonly OAuthTokenStorage tokenStorage;
        private OAuthToken storedToken;

        public LocalStorageAuthenticator(OAuthTokenStorage tokenStorage, IRestClient restClient) : base(restClient)
        {
            this.tokenStorage = tokenStorage;
        }

        protected override void OnBeforeAuthenticate()
        {
            // Read again on every attempt, so a token saved in the meantime is picked up.
            storedToken = tokenStorage.Token;
            if (string.IsNullOrEmpty(storedToken?.RefreshToken))
            {
                throw new System.Exception("No stored token");
            }
        }

        protected override OAuthRequestData GetOAuthRequestData()
        {
            return new OAuthRequestData
            {
                ClientId = "launcher",
                GrantType = "refresh_token",
                RefreshToken = storedToken.RefreshToken
            };
        }
    }
}
