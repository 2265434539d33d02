/*
 * Obtains and keeps the OAuth access token. AuthenticateAsync and RefreshAuthenticationAsync
 * choose a stored token from the token provider and start an asynchronous call on the
 * authenticator. The results come back through the authenticator's AuthenticationFinished event
 * and the notifier's NotificationReceived event. Both result handlers write the token, its expiry,
 * the login URL and the permanent connection into the provider, then call every imported
 * interceptor and raise AuthenticationChanged, and also AnonymousToRegistered when an anonymous
 * token gave way to a registered one. An interlocked flag lets only one started authentication run
 * at a time, and NotificationReceived results are dropped while it is set. The query methods read
 * only the provider and count a token as expired 30 seconds before its recorded expiration.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Net;
using System.Threading;

namespace Dalrotia.OE.WinCore
{
    using Dalrotia.OE.WinCore.Interface;
    using Dalrotia.OE.WinCore.Utility;

    [Export(typeof(IAcpOauthValidator))]
    public class AcpOauthValidator : IAcpOauthValidator
    {
        private readonly IAcpAuthenticator authenticator;
        private readonly ITokenProvider tokenProvider;
        private readonly IAcpOauthNotifier acpOauthNotifier;
        private readonly IEnumerable<IOauthFlowInterceptor> oauthFlowInterceptors;
        /// <summary>
        /// Safety margin used by AccessTokenIsExpired: a token with 20 seconds left already counts
        /// as expired, because 30 s &gt; 20 s.
        /// </summary>
        private readonly TimeSpan timeSpanBeforeTokenExpiration = TimeSpan.FromSeconds(30);
        private readonly Lazy<ILogger> logger = new Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);
        /// <summary>
        /// Deletes the stored token that the current attempt used. It is invoked only when
        /// AuthenticationFinished reports 401, 400 or 500, and it is cleared after every
        /// AuthenticationFinished.
        /// </summary>
        private Action onUnauthorizedAuthentication;
        /// <summary>
        /// Access token captured by RefreshAuthenticationAsync before it deletes that token, so the
        /// anonymous-to-registered check can still see it; the check consumes it once.
        /// </summary>
        private string oldAccessToken;
        /// <summary>
        /// 0 means idle and 1 means an authentication call was started; it is changed only through
        /// Interlocked.
        /// </summary>
        private int authenticationInProgress = 0;

        [ImportingConstructor]
        public AcpOauthValidator(IAcpAuthenticator authenticator, ITokenProvider tokenProvider, IAcpOauthNotifier acpOauthNotifier, [ImportMany] IEnumerable<IOauthFlowInterceptor> oauthFlowInterceptors)
        {
            this.authenticator = authenticator;
            this.tokenProvider = tokenProvider;
            this.acpOauthNotifier = acpOauthNotifier;
            this.oauthFlowInterceptors = oauthFlowInterceptors;

            this.authenticator.AuthenticationFinished += OnAuthenticationFinished;
            this.acpOauthNotifier.NotificationReceived += OnNotificationReceived;

            // Each event also gets a logging-only handler, which is separate from the
            // state-changing handler above.
            this.authenticator.AuthenticationFinished += OnBackendRepositoryReceivedLogToken;
            this.acpOauthNotifier.NotificationReceived += OnBackendRepositoryReceivedLogToken;
        }

        public event EventHandler<AcpOAuthEventArgs> AuthenticationChanged;
        public event EventHandler<EventArgs> AnonymousToRegistered;

        /// <summary>
        /// Swallows every exception, including a failed JWT parse of a null or old-schema token, so
        /// that logging can never throw out of the event.
        /// </summary>
        private void OnBackendRepositoryReceivedLogToken(object sender, AcpOAuthEventArgs acpOAuthEventArgs)
       {
            try
            {
                var token = new JsonWebToken<JwtPayloadData>(acpOAuthEventArgs?.AcpOAuthToken?.AccessToken);
                logger.Value.Debug(
                    $"Received new AccessToken. IsAuthenticated = {acpOAuthEventArgs?.IsAuthenticated} , IsAnonymous = {token?.Payload?.Anonymous}, Scope = {token?.Payload?.Scope}");
            }
            catch { }
        }


        private void OnAuthenticationFinished(object sender, AcpOAuthEventArgs acpOAuthEventArgs)
        {
            var changedFromAnonymousToRegistered = false;
            if (acpOAuthEventArgs.IsAuthenticated)
            {
                // Must run before SaveToken, because SaveToken overwrites OauthAccessToken, which
                // the comparison falls back to when oldAccessToken is null.
                changedFromAnonymousToRegistered = ChangedFromAnonymousToRegistered(acpOAuthEventArgs);
                try
                {
                    var jwtToken = new JsonWebToken<JwtPayloadData>(acpOAuthEventArgs.AcpOAuthToken.AccessToken);
                    SaveToken(acpOAuthEventArgs.AcpOAuthToken, jwtToken);
                    // Runs after SaveToken and before ProvideLegacyTokenFunctionality, which
                    // writes a registered access token back into RegisteredToken. In the opposite
                    // order, the deletion would erase that new value. This step also removes the
                    // custom kit token, so HasValidToken can turn true.
                    DeleteAndUpdateOldTokens();
                    ProvideLegacyTokenFunctionality(acpOAuthEventArgs.AcpOAuthToken.AccessToken);
                }
                catch (Exception e)
                {
                    logger.Value.Error(e, "Unable to save token data into settings file.");
                }
            }
            else if (acpOAuthEventArgs.StatusCode == HttpStatusCode.Unauthorized || acpOAuthEventArgs.StatusCode == HttpStatusCode.BadRequest || acpOAuthEventArgs.StatusCode == HttpStatusCode.InternalServerError)
            {
                onUnauthorizedAuthentication?.Invoke();
            }

            // The callback is cleared and the flag released on every outcome, before events are
            // raised, so a subscriber can start a new authentication from its handler.
            onUnauthorizedAuthentication = null;
            ResetAuthenticationInProgress();
            // Interceptors see the change before AuthenticationChanged subscribers do.
            OnAuthenticationChanging(acpOAuthEventArgs);
            OnAuthenticationChanged(acpOAuthEventArgs);

            if (changedFromAnonymousToRegistered)
            {
                OnAnonymousToRegistered();
            }
        }

        /// <summary>
        /// Handles results the validator did not request. Unlike OnAuthenticationFinished, it
        /// neither deletes the legacy token stores nor runs onUnauthorizedAuthentication. The
        /// comparison runs even for unauthenticated results, so it still consumes oldAccessToken.
        /// </summary>
        private void OnNotificationReceived(object sender, AcpOAuthEventArgs acpOAuthEventArgs)
        {
            if (IsAuthenticationInProgress()) return;
            var changedFromAnonymousToRegistered = ChangedFromAnonymousToRegistered(acpOAuthEventArgs);
            if (acpOAuthEventArgs.IsAuthenticated)
            {
                // The parse sits outside the try, so only failures in SaveToken and
                // ProvideLegacyTokenFunctionality are logged here.
                var jwtToken = new JsonWebToken<JwtPayloadData>(acpOAuthEventArgs.AcpOAuthToken.AccessToken);
                try
                {
                    SaveToken(acpOAuthEventArgs.AcpOAuthToken, jwtToken);
                    ProvideLegacyTokenFunctionality(acpOAuthEventArgs.AcpOAuthToken.AccessToken);
                }
                catch (Exception e)
                {
                    logger.Value.Error(e, "Unable to save token data into settings file.");
                }
            }

            ResetAuthenticationInProgress();
            OnAuthenticationChanging(acpOAuthEventArgs);
            OnAuthenticationChanged(acpOAuthEventArgs);

            if (changedFromAnonymousToRegistered)
            {
                OnAnonymousToRegistered();
            }
        }

        private void OnAuthenticationChanging(AcpOAuthEventArgs acpOAuthEventArgs)
        {
            // Each interceptor is called with the same event args, in enumeration order, each
            // inside its own Catch.All call.
            foreach(var oauthFlowInterceptor in oauthFlowInterceptors)
            {
                Catch.All(() => oauthFlowInterceptor.AuthenticationChanging(acpOAuthEventArgs));
            }
        }

        private void OnAuthenticationChanged(AcpOAuthEventArgs acpOAuthEventArgs)
        {
            AuthenticationChanged.SafeInvoke(this, acpOAuthEventArgs);
        }

        private void OnAnonymousToRegistered()
        {
            AnonymousToRegistered.SafeInvoke(this, EventArgs.Empty);
        }


        private bool ChangedFromAnonymousToRegistered(AcpOAuthEventArgs acpOAuthEventArgs)
        {
            // Example: if no token was ever stored, the old token is empty and IsAnonymousToken
            // returns true. A first registered login without a custom kit token then counts as
            // anonymous to registered.
            var oldAccessTokenCopy = oldAccessToken ?? tokenProvider.OauthAccessToken;
            oldAccessToken = null;
            return IsAnonymousToken(oldAccessTokenCopy) &&
                   string.IsNullOrEmpty(tokenProvider.CustomKitToken) &&
                   acpOAuthEventArgs.IsAuthenticated &&
                   !IsAnonymousToken(acpOAuthEventArgs.AcpOAuthToken.AccessToken);
        }

        /// <summary>
        /// Called only after a successful AuthenticationFinished has saved the new token.
        /// </summary>
        private void DeleteAndUpdateOldTokens()
        {
            tokenProvider.DeleteAnonymousToken();
            tokenProvider.DeleteRegisteredToken();
            tokenProvider.DeleteCustomKitToken();
        }

        /// <summary>
        /// ExpiresIn is read as seconds from now: 3600 gives now plus one hour, and
        /// AccessTokenIsExpired reports expiry from 59:30 on. A value of 0 stores null, which means
        /// the token never expires. Anonymous tokens clear the permanent connection and registered
        /// tokens clear the login URL. An empty incoming value keeps whatever was stored before.
        /// </summary>
        private void SaveToken(AcpOAuthToken oauthToken, JsonWebToken<JwtPayloadData> jwtToken)
        {
            tokenProvider.OauthAccessToken = oauthToken.AccessToken;
            tokenProvider.OauthRefreshToken = oauthToken.RefreshToken;
            if (oauthToken.ExpiresIn != 0)
            {
                tokenProvider.OuathAccessTokenExpirationDate = DateTime.UtcNow.AddSeconds(oauthToken.ExpiresIn);
            }
            else
            {
                tokenProvider.OuathAccessTokenExpirationDate = null;
            }

            if (jwtToken.Payload.Anonymous)
            {
                tokenProvider.PermanentConnection = string.Empty;
                if (!string.IsNullOrEmpty(oauthToken.LoginUrl))
                {
                    tokenProvider.OauthLoginUrl = oauthToken.LoginUrl;
                }
            }
            else
            {
                tokenProvider.OauthLoginUrl = string.Empty;
                if (!string.IsNullOrEmpty(oauthToken.PermanentConnection))
                {
                    tokenProvider.PermanentConnection = oauthToken.PermanentConnection;
                }
            }
        }

        private void ProvideLegacyTokenFunctionality(string token)
        {
            // Only registered access tokens are kept as RegisteredToken, which AuthenticateAsync
            // later refreshes with the "lt-launcher-" prefix.
            if (!IsAnonymousToken(token))
            {
                tokenProvider.RegisteredToken = token;
            }
        }

        public bool IsAuthenticationPending()
        {
            // A custom kit token always needs to be exchanged, even when the access token is still
            // valid.
            var isAuthenticationPending = HasCustomKitToken() || !AccessTokenIsValid();
            logger.Value.Debug($"IsAuthenticationPending = {isAuthenticationPending}");
            return isAuthenticationPending;
        }

        /// <summary>
        /// Without a valid access token the result depends only on the custom kit token. For
        /// example, an expired registered token and no custom kit token gives true.
        /// </summary>
        public bool IsAnonymous()
        {
            if (AccessTokenIsValid())
            {
                return IsAnonymousToken(tokenProvider.OauthAccessToken);
            }

            return string.IsNullOrEmpty(tokenProvider.CustomKitToken);
        }

        private bool IsAnonymousToken(string token)
        {
            // Missing tokens, payloads without the claim and unparseable tokens all count as
            // anonymous.
            if (string.IsNullOrEmpty(token))
            {
                return true;
            }

            try
            {
                var jwtToken = new JsonWebToken<JwtPayloadData>(token);
                return jwtToken.Payload?.Anonymous ?? true;
            }
            catch (ArgumentException)
            {
                // Brute force refresh AccessToken when an old schema is recived.
                // An old schema Token does not contain the field "Anonymous".
                return true;
            }
        }

        public bool HasValidToken()
        {
            // Always the negation of IsAuthenticationPending: V && !C equals !(C || !V).
            return AccessTokenIsValid() && !HasCustomKitToken();
        }

        private bool AccessTokenIsValid()
        {
            var isValid = !string.IsNullOrEmpty(tokenProvider.OauthAccessToken) && !AccessTokenIsExpired();
            logger.Value.Debug($"AccessTokenIsValid = {isValid}");
            return isValid;
        }

        private bool HasCustomKitToken()
        {
            var hasCustomKitToken = !string.IsNullOrEmpty(tokenProvider.CustomKitToken);
            logger.Value.Debug($"HasCustomKitToken = {hasCustomKitToken}");
            return hasCustomKitToken;
        }

        private bool AccessTokenIsExpired()
        {
            // With no stored expiration date, the token never counts as expired.
            if (tokenProvider.OuathAccessTokenExpirationDate.HasValue)
            {
                logger.Value.Debug($"AccessTokenIsExpired: ExpirationDate is {tokenProvider.OuathAccessTokenExpirationDate.Value}");
                var remainingTime = tokenProvider.OuathAccessTokenExpirationDate.Value - DateTime.UtcNow;
                var result = timeSpanBeforeTokenExpiration > remainingTime;
                logger.Value.Debug($"AccessTokenIsExpired : {result}");
                return result;
            }

            logger.Value.Debug($"AccessTokenIsExpired : false");
            return false;
        }

        public bool TryGetPermanentConnectionUri(out Uri permanentConnectionUrl)
        {
            // Returns false when the stored value is empty or is not an absolute URI.
            return Uri.TryCreate(tokenProvider.PermanentConnection, UriKind.Absolute, out permanentConnectionUrl);
        }

        public bool TryGetLoginUri(out Uri loginUri)
        {
            return Uri.TryCreate(tokenProvider.OauthLoginUrl, UriKind.Absolute, out loginUri);
        }

        /// <summary>
        /// Every branch that starts an authenticator call leaves the flag set until
        /// AuthenticationFinished clears it. The branch for a still-valid token clears the flag
        /// itself, and a call made while the flag is set is dropped.
        /// </summary>
        public void AuthenticateAsync()
        {
            if (!TrySetAuthenticationInProgress())
            {
                return;
            }

            // the order of these if statements defines the precedence of tokens, the topmost has the highest precedence
            if (HasCustomKitToken())
            {
                // If the exchange is rejected with 401, 400 or 500, the custom kit token is
                // deleted.
                onUnauthorizedAuthentication = tokenProvider.DeleteCustomKitToken;
                if(AccessTokenIsValid())
                {
                    // The current access token is sent along only while it is still valid.
                    authenticator.AuthenticateWithCustomKitAndPermanentTokenAsync(tokenProvider.CustomKitToken, tokenProvider.OauthAccessToken);
                }
                else
                {
                    authenticator.AuthenticateWithCustomKitTokenAsync(OeProductInfo.Instance.PartnerId, tokenProvider.CustomKitToken);
                }

                return;
            }
            
            if (AccessTokenIsValid())
            {
                ResetAuthenticationInProgress();
                return;
            }

            if (!string.IsNullOrEmpty(tokenProvider.RegisteredToken))
            {
                onUnauthorizedAuthentication = tokenProvider.DeleteRegisteredToken;
                // The "lt-launcher-" prefix is added only to RegisteredToken; the anonymous and
                // refresh tokens below are sent unchanged.
                authenticator.RefreshAuthenticationAsync(OeProductInfo.Instance.PartnerId, "lt-launcher-" + tokenProvider.RegisteredToken);
                return;
            }

            if (!string.IsNullOrEmpty(tokenProvider.AnonymousToken))
            {
                onUnauthorizedAuthentication = tokenProvider.DeleteAnonymousToken;
                authenticator.RefreshAuthenticationAsync(OeProductInfo.Instance.PartnerId, tokenProvider.AnonymousToken);
                return;
            }

            if (!string.IsNullOrEmpty(tokenProvider.OauthRefreshToken))
            {
                onUnauthorizedAuthentication = tokenProvider.DeleteOauthRefeshToken;
                authenticator.RefreshAuthenticationAsync(OeProductInfo.Instance.PartnerId, tokenProvider.OauthRefreshToken);
                return;
            }

            // Last resort when no token is stored. With nothing to discard,
            // onUnauthorizedAuthentication stays as it is.
            authenticator.AuthenticateAsync(OeProductInfo.Instance.PartnerId);
        }

        /// <summary>
        /// Forces a new token even if the current one is still valid. The old access token is saved
        /// first, so anonymous-to-registered detection still works after the deletions below.
        /// </summary>
        public void RefreshAuthenticationAsync()
        {
            if (!TrySetAuthenticationInProgress())
            {
                return;
            }

            oldAccessToken = tokenProvider.OauthAccessToken;
            tokenProvider.DeleteOauthAccessToken();
            tokenProvider.DeleteRegisteredToken();
            tokenProvider.DeleteAnonymousToken();
            if (!string.IsNullOrEmpty(tokenProvider.OauthRefreshToken))
            {
                onUnauthorizedAuthentication = tokenProvider.DeleteOauthRefeshToken;
                authenticator.RefreshAuthenticationAsync(OeProductInfo.Instance.PartnerId, tokenProvider.OauthRefreshToken);
            }
            else
            {
                // if there is no refresh token, then try to authenticate
                ResetAuthenticationInProgress();
                // Since the access, registered and anonymous tokens were just deleted and no
                // refresh token exists, this reaches either the custom kit branch or the plain
                // AuthenticateAsync call.
                AuthenticateAsync();
            }
        }

        private bool TrySetAuthenticationInProgress()
        {
            // CompareExchange returns the previous value, so 0 means this call changed the flag
            // from 0 to 1 and owns the authentication.
            return Interlocked.CompareExchange(ref authenticationInProgress, 1, 0) == 0;
        }

        private void ResetAuthenticationInProgress()
        {
            // Releases the flag only when it was set; when it is already 0 it stays 0.
            Interlocked.CompareExchange(ref authenticationInProgress, 0, 1);
        }

        private bool IsAuthenticationInProgress()
        {
            // A compare-exchange from 1 to 1 never changes the flag. It serves only as an atomic
            // read.
            return Interlocked.CompareExchange(ref authenticationInProgress, 1, 1) == 1;
        }
    }
}
