/*
 * Holds an anonymous device token for data-contract serialization, where it is written under the
 * member name "token".
 */
using System.Runtime.Serialization;

namespace Dalrotia.OE.MiniGui
{
    [DataContract]
    public class RegisterDeviceAnonymousTokenData
    {
        public RegisterDeviceAnonymousTokenData(string token)
        {
            this.AnonymousToken = token;
        }

        [DataMember(Name = "token")]
        public string AnonymousToken { get; set; }        
    }
}
