using System;

namespace Dalrotia.OE.WinCore
{
    /// <summary>
    /// Validates existing OAuth authentication data. Provides autohealing and refreshing capabilities.
    /// Triggered by requests. Everyone can ask for the current OAuth authentication status.
    /// </summary>
    public interface IAcpOauthValidator
    {
        /// <summary>
        /// Raised whenever the authentication data changed for whatever reason.
        /// This includes changes like getting anonymous or registered and acquiring and losing of permanent connections. 
        /// </summary>
        event EventHandler<AcpOAuthEventArgs> AuthenticationChanged;

        /// <summary>
        /// Raised when authentication changed from anonymous to a registered account.
        /// </summary>
        event EventHandler<EventArgs> AnonymousToRegistered;

        /// <summary>
        /// Starts possible refreshing/healing process to ensure valid authentication data.
        /// New authentication data may be triggered afterwards (e.g. refreshed tokens).
        /// </summary>
        void AuthenticateAsync();

        /// <summary>
        /// Starts possible refreshing/healing process to ensure valid authentication data.
        /// New authentication data may be triggered afterwards (e.g. refreshed tokens).
        /// Will try to use a refresh token if available.
        /// </summary>
        void RefreshAuthenticationAsync();

        /// <summary>
        /// Tells if there is a valid token (anonymous or registered).
        /// </summary>
        /// <returns>true if there is a valid token</returns>
        bool HasValidToken();

        /// <summary>
        /// Tells wether the OAuth token is anonymous.
        /// </summary>
        /// <returns>Anonymous indicator</returns>
        bool IsAnonymous();

        /// <summary>
        /// Tries to get the permanent connection URI. This requires everything concerning the authentication to work like token
        /// not being expired etc. So this will only succeed to fill uri in case all properties identifying a valid connection 
        /// exist and are valid. It is intended as a helper for the acquire connection.
        /// </summary>
        /// <param name="permanentConnection">Gets filled with the URI if successful - otherwise null</param>
        /// <returns>true if the URI was fetched</returns>
        bool TryGetPermanentConnectionUri(out Uri permanentConnection);

        /// <summary>
        /// If there is no OAuth token this validator can't do anything.
        /// It's a helper function for the token request controller.
        /// </summary>
        /// <param name="loginUri">A login link provided by the oauth service - fills out the URI, null if it could not be acquired</param>
        /// <returns>Succes indicator</returns>
        bool TryGetLoginUri(out Uri loginUri);

        /// <summary>
        /// Indicates whether an authentication process is still running.
        /// </summary>
        /// <returns>true if authentication is running, else false</returns>
        bool IsAuthenticationPending();
    }
}
