/*
 * Fetches an OAuth token by posting a subclass-supplied body as JSON to "/v2/oauth" on its own
 * client. It logs the exchange and throws on any non-200 reply. Subclasses differ only in the
 * grant data they send.
 */
namespace Dalrotia.Connect.Installer.REST.Authentication
{
    using System.Threading.Tasks;
    using RestSharp;

    public abstract class OAuthAuthenticator : Authenticator
    {
        private readonly IRestClient restClient;

        protected abstract OAuthRequestData GetOAuthRequestData();

        protected OAuthAuthenticator(IRestClient restClient)
        {
            this.restClient = restClient;
        }

        /// <summary>
        /// Client-level credentials come from the authenticator attached to restClient. A failure
        /// is logged as a warning and rethrown unchanged, so the retry handling in Authenticator
        /// sees it.
        /// </summary>
        protected override async Task<OAuthToken> AuthenticateAsync()
        {
            Logger.Instance.Info("OAuth: Obtaining token...");

            var request = new RestRequest("/v2/oauth", Method.POST) {RequestFormat = DataFormat.Json};
            request.AddBody(GetOAuthRequestData());

            Logger.Instance.Debug(
                $"Send request: {request.Method} {restClient.BuildUri(request)}");
            IRestResponse<OAuthToken> response = await restClient.ExecuteTaskAsync<OAuthToken>(request);
            Logger.Instance.Debug($"Received response: {response.StatusCode}");

            try
            {
                EnsureSuccess(response);
                Logger.Instance.Info("OAuth: Obtaining token succeeded");
                return response.Data;
            }
            catch (System.Exception e)
            {
                Logger.Instance.Warn($"OAuth: Obtaining token failed: {e.Message}");
                throw;
            }
        }
    }
}
