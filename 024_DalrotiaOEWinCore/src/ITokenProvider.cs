using System;

namespace Dalrotia.OE.WinCore
{
    /// <summary>
    /// Interface for saving and getting oauth values
    /// </summary>
    public interface ITokenProvider
    {
        /// <summary>
        /// The oauth access token
        /// </summary>
        string OauthAccessToken { get; set; }

        /// <summary>
        /// The oauth refresh token
        /// </summary>
        string OauthRefreshToken { get; set; }

        /// <summary>
        /// The oauth login url
        /// </summary>
        string OauthLoginUrl { get; set; }

        /// <summary>
        /// The permanent connection url, if there is one.
        /// </summary>
        string PermanentConnection { get; set; }

        /// <summary>
        /// The anonymous token
        /// </summary>
        string AnonymousToken { get; }

        /// <summary>
        /// The registered token
        /// </summary>
        string RegisteredToken { get; set; }

        /// <summary>
        /// The expiration date of the oauth access token.
        /// </summary>
        DateTime? OuathAccessTokenExpirationDate { get; set; }

        /// <summary>
        /// The <see cref="CustomKitToken"/>.
        /// </summary>
        string CustomKitToken { get; }

        /// <summary>
        /// Deletes the anonymous token
        /// </summary>
        void DeleteAnonymousToken();

        /// <summary>
        /// Deletes the registered token
        /// </summary>
        void DeleteRegisteredToken();

        /// <summary>
        /// Deletes the customkit token
        /// </summary>
        void DeleteCustomKitToken();

        /// <summary>
        /// Builds and returns the access token as registered.
        /// </summary>
        /// <returns>ACP formated access token</returns>
        string GetAccessTokenAsBearer();

        /// <summary>
        /// Deletes the Oauth Access token
        /// </summary>
        void DeleteOauthAccessToken();

        /// <summary>
        /// Deletes the Oauth Refresh token
        /// </summary>
        void DeleteOauthRefeshToken();
    }
}
