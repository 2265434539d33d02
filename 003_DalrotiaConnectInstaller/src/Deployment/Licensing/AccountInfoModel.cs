/*
 * Data contract for the account data given to the elevated writer: OAuth access and refresh
 * tokens, their lifetime, the local user, and the date the GDPR terms were accepted. The
 * DataMember names set the JSON keys, such as access_token and accept_date.
 */
using System.Runtime.Serialization;

namespace Dalrotia.Connect.Installer.Deployment.Licensing
{
    [DataContract]
    public class AccountInfoModel
    {
        [DataMember(Name = "oauth")]
        public OAuth OauthData { get; set; }

        [DataMember(Name = "gdpr")]
        public Gdpr GdprData { get; set; }

        [DataContract]
        public class OAuth
        {
            [DataMember(Name = "access_token")]
            public string AccessToken { get; set; }

            [DataMember(Name = "refresh_token")]
            public string RefreshToken { get; set; }

            [DataMember(Name = "expires_in")]
            public int ExpiresIn { get; set; }

            [DataMember(Name = "local_user")]
            public string LocalUser { get; set; }
        }

        [DataContract]
        public class Gdpr
        {
            [DataMember(Name = "accept_date")]
            public string AcceptDate { get; set; }
        }
    }
}
