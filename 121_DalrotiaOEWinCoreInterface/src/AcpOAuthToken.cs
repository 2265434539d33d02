using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore.Interface
{
    /// <summary>
    /// Maps the snake_case token fields onto properties through DataMember names; renaming a
    /// property leaves the wire format unchanged.
    /// </summary>
    [DataContract]
    public class AcpOAuthToken
    {
        [DataMember(Name = "access_token")]
        public string AccessToken { get; set; }

        [DataMember(Name = "token_type")]
        public string TokenType { get; set; }

        [DataMember(Name = "refresh_token")]
        public string RefreshToken { get; set; }

        [DataMember(Name = "expires_in")]
        public int ExpiresIn { get; set; }

        /// <summary>Set on receipt from ExpiresIn (UTC); not sent.</summary>
        public System.DateTime ExpirationDate { get; set; }

        [DataMember(Name = "login_url")]
        public string LoginUrl { get; set; }

        /// <summary>
        /// Carries no DataMember attribute, so DataContract serialization neither writes nor reads
        /// this value.
        /// </summary>
        public string PermanentConnection { get; set; }

        /// <summary>
        /// Returns the AccessToken together with token type as bearer.  Bearer is automatically appended
        /// to the token.
        /// </summary>
        public string GetTokenAsBearer()
        {
            // A null AccessToken gives "Bearer " with the trailing space and nothing after it.
            return "Bearer " + AccessToken;
        }
    }
}
