/*
 * Exchanges a custom kit token and the device hardware id for an OAuth token. It refuses to start
 * when the package carries no token, so a composed authenticator falls through to its next source.
 */
namespace Dalrotia.Connect.Installer.REST.Authentication
{
    using System;
    using RestSharp;

    public class CustomKitTokenAuthenticator : OAuthAuthenticator
    {
        private readonly string customKitToken;
        private readonly string hardwareId;

        public CustomKitTokenAuthenticator(IRestClient restClient, string customKitToken, string hardwareId)
            : base(restClient)
        {
            this.customKitToken = customKitToken;
            this.hardwareId = hardwareId;
        }

        /// <summary>
        /// Checks the package's current token, which BackendApi also passes in as customKitToken; a
        /// null or empty token throws before any request is sent.
        /// </summary>
        protected override void OnBeforeAuthenticate()
        {
            if (String.IsNullOrEmpty(Package.PackageInfo.Current.Token))
            {
                throw new System.Exception("No custom kit token provided");
            }
        }

        /// <summary>
        /// This is the OAuth request body; the kit token travels in the code field.
        /// </summary>
        protected override OAuthRequestData GetOAuthRequestData()
        {
            return new OAuthRequestData
            {
                GrantType = "cktok_login",
                ClientId = "launcher",
                Code = customKitToken,
                HardwareId = hardwareId
            };
        }
    }
}
