/*
 * Data contract named login-urls whose only member is a url string.
 */
using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes
{
    [DataContract(Name ="login-urls")]
    public class LoginUrls
    {
        [DataMember(Name ="url")]
        public string Url { get; set; }
    }
}
