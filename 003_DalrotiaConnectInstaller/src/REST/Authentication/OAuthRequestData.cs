/*
 * Forms the body of a token request posted to "/v2/oauth", with JSON names set by the DataMember
 * attributes. Each grant fills only some fields: client_credentials and authorization_code set the
 * client id and grant, and the custom kit grant adds the code and hardware id.
 */
namespace Dalrotia.Connect.Installer.REST.Authentication
{
    using System;
    using System.Runtime.Serialization;

    [DataContract]
    public class OAuthRequestData
    {
        [DataMember(Name = "grant_type")]
        public String GrantType { get; set; }

        [DataMember(Name = "code")]
        public String Code { get; set; }

        [DataMember(Name = "client_id")]
        public String ClientId { get; set; }

        [DataMember(Name = "refresh_token")]
        public String RefreshToken { get; set; }

        [DataMember(Name = "hardware_id")]
        public String HardwareId { get; set; }
    }
}
