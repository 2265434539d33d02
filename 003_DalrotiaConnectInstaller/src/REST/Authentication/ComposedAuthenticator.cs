/*
 * Chooses a token source by trying several authenticators in array order and keeping the first
 * that succeeds for all later calls; that token is also written to token storage. It runs inside
 * the base class's single-fetch flow. It also serves JSON web tokens built from the chosen access
 * token.
 */
namespace Dalrotia.Connect.Installer.REST.Authentication
{
    using System;
    using System.Threading.Tasks;
    using RestSharp;

    public class ComposedAuthenticator : Authenticator, IJsonWebTokenProvider
    {
        private readonly Authenticator[] authenticators;
        private Authenticator currentAuthenticator;
        private readonly OAuthTokenStorage tokenStorage;

        public ComposedAuthenticator(Authenticator[] authenticators, OAuthTokenStorage tokenStorage)
        {
            this.authenticators = authenticators;
            this.tokenStorage = tokenStorage;
        }

        /// <summary>
        /// Calls each candidate's own Authenticate synchronously, and any exception moves on to the
        /// next one. If every candidate fails, currentAuthenticator stays null and the task carries
        /// null. Only a success sets currentAuthenticator, so a later call to this method tries the
        /// whole list again.
        /// </summary>
        protected override Task<OAuthToken> AuthenticateAsync()
        {
            if (currentAuthenticator == null)
            {
                foreach (var authenticator in authenticators)
                {
                    try
                    {
                        authenticator.Authenticate();
                        OAuthToken = authenticator.OAuthToken;
                        currentAuthenticator = authenticator;
                        tokenStorage.Token = OAuthToken;
                    }
                    catch (Exception)
                    {
                        continue;
                    }

                    break;
                }
            }

            return Task.FromResult(currentAuthenticator?.OAuthToken);
        }

        /// <summary>
        /// Resources under "/v2/apps" go out without a token. The check is a plain prefix test, so
        /// "/v2/app-instances" does not match (its eighth character is '-') and is still
        /// authenticated.
        /// </summary>
        protected override bool IsAuthenticationNeeded(IRestRequest request)
        {
            if (request.Resource.StartsWith("/v2/apps", StringComparison.InvariantCulture))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs AuthenticateAsync to completion first so that a candidate is chosen, then decodes
        /// the current access token. A malformed token makes JsonWebToken throw an
        /// ArgumentException. When no candidate succeeded, the method returns null in place of a
        /// task.
        /// </summary>
        public Task<JsonWebToken> GetJsonWebTokenAsync()
        {
            AuthenticateAsync().Wait();
            if (currentAuthenticator == null)
            {
                return null;
            }

            return Task.FromResult(new JsonWebToken(currentAuthenticator.OAuthToken.AccessToken));
        }
    }
}
