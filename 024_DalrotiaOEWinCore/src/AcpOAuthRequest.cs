/*
 * Request body for the "/v2/oauth" calls; the DataMember names set the snake_case JSON field
 * names, and each grant type fills only the fields it uses.
 */
using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore
{
    [DataContract]
    public class AcpOAuthRequest
    {
        [DataMember(Name = "grant_type")]
        public string GrantType { get; set; }

        [DataMember(Name = "code")]
        public string Code { get; set; }

        [DataMember(Name = "client_id")]
        public string ClientId { get; set; }

        [DataMember(Name = "refresh_token")]
        public string RefreshToken { get; set; }

        [DataMember(Name = "hardware_id")]
        public string HardwareId { get; set; }
    }
}
