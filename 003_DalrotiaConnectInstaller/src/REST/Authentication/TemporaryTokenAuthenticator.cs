/*
 * Requests a token with the client_credentials grant. In BackendApi its client sends Basic
 * credentials through ClientSecretAuthenticator, and the resulting token then authorises the
 * anonymous user's create calls and token request.
 */
namespace Dalrotia.Connect.Installer.REST.Authentication
{
    using RestSharp;

    public class TemporaryTokenAuthenticator : OAuthAuthenticator
    {
        public TemporaryTokenAuthenticator(IRestClient restClient) : base(restClient)
        {
        }

        protected override OAuthRequestData GetOAuthRequestData()
        {
            return new OAuthRequestData
                {ClientId = "launcher", GrantType = "client_credentials"};
        }
    }
}
