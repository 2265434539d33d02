/*
 * Data contract for an OAuth token; the DataMember names give the snake_case keys used when it is
 * serialized. LegacyTokenLoader sets only the type, access and refresh token, so ExpiresIn and
 * LoginUrl keep their defaults there.
 */
using System.Runtime.Serialization;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Migration.ConnectClient.Utils.OAuthTokenImport
{
    [DataContract]
    public class OAuthToken
    {
        [DataMember(Name = "access_token")]
        public string AccessToken { get; set; }

        [DataMember(Name = "token_type")]
        public string TokenType { get; set; }

        [DataMember(Name = "refresh_token")]
        public string RefreshToken { get; set; }

        [DataMember(Name = "expires_in")]
        public int ExpiresIn { get; set; }

        [DataMember(Name = "login_url")]
        public string LoginUrl { get; set; }
    }
}
