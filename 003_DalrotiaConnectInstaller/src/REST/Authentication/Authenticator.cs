/*
 * Base class for the token-based authenticators. RestSharp calls Authenticate for each request;
 * when the request needs it, this obtains a token once and adds it as a Bearer Authorization
 * header. A three-state field, guarded by a lock on the instance, lets concurrent callers share
 * one pending AuthenticateAsync task and keeps a success for every later request. A failure resets
 * the state so that the next call tries again. Subclasses supply the token fetch, and they may
 * exempt requests or run checks before fetching.
 */
namespace Dalrotia.Connect.Installer.REST.Authentication
{
    using System;
    using System.Threading.Tasks;
    using RestSharp;
    using RestSharp.Authenticators;
    using RestSharp.Deserializers;
    using RestSharp.Serialization.Json;

    public abstract class Authenticator : IAuthenticator
    {
        private enum AuthenticationStatus
        {
            NotAuthenticated,
            Authenticating,
            Authenticated
        }

        /// <summary>
        /// Moves from NotAuthenticated to Authenticating to Authenticated; only a failed task sends
        /// it back to NotAuthenticated.
        /// </summary>
        private AuthenticationStatus authenticationStatus = AuthenticationStatus.NotAuthenticated;
        private Task<OAuthToken> authenticationTaskAsync;

        public OAuthToken OAuthToken { get; protected set; }

        /// <summary>
        /// This is the RestSharp entry point. Requests for which IsAuthenticationNeeded returns
        /// false are sent without an Authorization header.
        /// </summary>
        public void Authenticate(IRestClient client, IRestRequest request)
        {
            if (IsAuthenticationNeeded(request))
            {
                Authenticate();
                AddTokenToRequest(request);
            }
        }

        /// <summary>
        /// OAuthToken must already be set; with a null token, reading AccessTokenAsBearer throws a
        /// NullReferenceException.
        /// </summary>
        public void AddTokenToRequest(IRestRequest request)
        {
            request.AddParameter("Authorization", OAuthToken.AccessTokenAsBearer, ParameterType.HttpHeader);
        }

        /// <summary>
        /// Blocks the caller until a token exists. OnBeforeAuthenticate runs first, so an exception
        /// from it stops the flow before any network call. Task.Run moves AuthorizeAsync off the
        /// caller's context before Wait, and Wait delivers failures wrapped in an
        /// AggregateException.
        /// </summary>
        public void Authenticate()
        {
            OnBeforeAuthenticate();
            Task.Run(() => AuthorizeAsync()).Wait();
        }

        protected virtual void OnBeforeAuthenticate()
        {
        }

        protected abstract Task<OAuthToken> AuthenticateAsync();

        protected virtual bool IsAuthenticationNeeded(IRestRequest request)
        {
            return true;
        }

        /// <summary>
        /// Checks, in order, for a transport error, an incomplete response, and then any status
        /// other than 200. For a non-200 reply the body is read as an OAuthError; for example, a
        /// 400 with body {"error":"invalid_grant"} throws "Unable to obtain token. StatusCode:
        /// BadRequest. OAuth Error: invalid_grant". If deserialising throws a
        /// SerializationException, that becomes the inner exception.
        /// </summary>
        protected void EnsureSuccess(IRestResponse response)
        {
            string unableToObtainToken = "Unable to obtain token.";
            if (response.ErrorException != null)
            {
                throw new System.Exception($"{unableToObtainToken} ErrorMessage: '{response.ErrorMessage}'",
                    response.ErrorException);
            }

            if (response.ResponseStatus != ResponseStatus.Completed)
            {
                throw new System.Exception($"{unableToObtainToken} ResponseStatus: {response.ResponseStatus}");
            }

            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                OAuthError error = null;
                try
                {
                    error = new JsonDeserializer().Deserialize<OAuthError>(response);
                }
                catch (System.Runtime.Serialization.SerializationException e)
                {
                    throw new System.Exception($"{unableToObtainToken} StatusCode: {response.StatusCode}.", e);
                }

                throw new System.Exception(
                    $"{unableToObtainToken} StatusCode: {response.StatusCode}. OAuth Error: {error?.Error}");
            }
        }

        /// <summary>
        /// The first call made while NotAuthenticated starts AuthenticateAsync inside the lock.
        /// Callers that arrive while Authenticating start nothing and await the same task. Once
        /// Authenticated, the method returns at once without touching OAuthToken.
        /// </summary>
        protected async Task AuthorizeAsync()
        {
            lock (this)
            {
                if (authenticationStatus == AuthenticationStatus.Authenticated)
                {
                    return;
                }

                if (authenticationStatus == AuthenticationStatus.NotAuthenticated)
                {
                    // If this task fails, the status goes back to NotAuthenticated and the failed
                    // task is dropped, so a later call tries again.
                    authenticationTaskAsync = AuthenticateAsync();
                    authenticationStatus = AuthenticationStatus.Authenticating;
                }
            }

            // Copying the field before awaiting keeps this caller on the task it saw, even if
            // another caller resets the field after a failure.
            var task = authenticationTaskAsync;
            if (task != null)
            {
                try
                {
                    OAuthToken = await task;
                }
                catch
                {
                    lock (this)
                    {
                        // Resets only while the field still holds this caller's task, so a retry
                        // that another caller has already started is not discarded.
                        if (authenticationTaskAsync == task)
                        {
                            authenticationStatus = AuthenticationStatus.NotAuthenticated;
                            authenticationTaskAsync = null;
                        }
                    }

                    throw;
                }

                lock (this)
                {
                    authenticationStatus = AuthenticationStatus.Authenticated;
                }
            }
        }
    }
}
