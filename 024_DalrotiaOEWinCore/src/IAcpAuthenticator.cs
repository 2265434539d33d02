using System;

namespace Dalrotia.OE.WinCore
{
    /// <summary>
    /// Initiates new authentication oauth flows.
    /// </summary>
    public interface IAcpAuthenticator
    {
        /// <summary>
        /// Finished authentications are announced by raising this events.
        /// </summary>
        event EventHandler<AcpOAuthEventArgs> AuthenticationFinished;

        /// <summary>
        /// Authenticate asynchronously.
        /// </summary>
        /// <param name="partnerId">The precisely identifying constant of the partner.</param>
        void AuthenticateAsync(string partnerId);

        /// <summary>
        /// Authenticate using a customkit token asynchronously.
        /// </summary>
        /// <param name="partnerId">The precisely identifying constant of the partner.</param>
        /// <param name="customKitToken">The customkit token.</param>
        void AuthenticateWithCustomKitTokenAsync(string partnerId, string customKitToken);

        /// <summary>
        /// Authenticate using a customkit and permanent token asynchronously.
        /// </summary>
        /// <param name="customKitToken">The customkit token.</param>
        /// <param name="permanentToken">The permanent token.</param>
        void AuthenticateWithCustomKitAndPermanentTokenAsync(string customKitToken, string permanentToken);

        /// <summary>
        /// Uses the refresh token to get fresh OAuth token asynchronously.
        /// </summary>
        /// <param name="partnerId">The partner id.</param>
        /// <param name="refreshToken">
        /// The refresh token of previously used authentication process.
        /// If it is null or empty, tokens stored in tokenprovider will be used.
        /// </param>
        void RefreshAuthenticationAsync(string partnerId, string refreshToken);
    }
}
