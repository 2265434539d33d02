namespace Dalrotia.OE.WinCore
{
    /// <summary>
    /// Dalrotia ACP OAuth constants
    /// </summary>
    public static class AcpOauth
    {
        /// <summary>
        /// "client secret" defined in the oauth api
        /// </summary>
        public const string ClientSecret = "<client-secret>";

        /// <summary>
        /// "client id" defined in the oauth api
        /// </summary>
        public const string ClientId = "<client-id>";

        /// <summary>
        /// These are the different values possible for the grant_type
        /// </summary>
        public static class GrantType
        {
            /// <summary>
            /// Grant type "clientCredentials" description
            /// </summary>
            public const string ClientCredentials = "client_credentials";

            /// <summary>
            /// Grant type for the refresh token
            /// </summary>
            public const string RefreshToken = "refresh_token";

            /// <summary>
            /// Grant type for the customkit token
            /// </summary>
            public const string CustomKitToken = "cktok_login";

            /// <summary>
            /// Grant type of a normal authorization flow
            /// </summary>
            public const string AuthorizationCode = "authorization_code";
        }

        /// <summary>
        /// The permanent connection header key
        /// </summary>
        public const string PermanentConnectionHeaderKey = "X-Dalrotia-Permanent-Connection-Url";
    }
}
