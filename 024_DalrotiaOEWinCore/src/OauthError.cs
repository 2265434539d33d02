/*
 * Data contract for an OAuth error response, mapping the error code and its description from the
 * error and error_description fields.
 */
using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore
{
    [DataContract]
    public class OauthError
    {
        [DataMember(Name = "error")]
        public string Error { get; set; }

        [DataMember(Name = "error_description")]
        public string ErrorDescription { get; set; }
    }
}
