/*
 * Holds the token reply from "/v2/oauth", mapped from its snake_case JSON fields;
 * OAuthTokenStorage also stores it as JSON.
 */
namespace Dalrotia.Connect.Installer.REST.Authentication
{
    using System;
    using System.Runtime.Serialization;

    [DataContract]
    public class OAuthToken
    {
        [DataMember(Name = "access_token")]
        public String AccessToken { get; set; }

        [DataMember(Name = "refresh_token")]
        public String RefreshToken { get; set; }

        [DataMember(Name = "expires_in")]
        public Int32 ExpiresIn { get; set; }

        /// <summary>
        /// Gives the value for the Authorization header; a null AccessToken yields just "Bearer ".
        /// </summary>
        public String AccessTokenAsBearer
        {
            get { return "Bearer " + AccessToken; }
        }
    }
}
