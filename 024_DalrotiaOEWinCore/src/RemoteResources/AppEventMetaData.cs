/*
 * Data contract with a single token string, carried under the JSON key "token".
 */
using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore.RemoteResources
{
    [DataContract] 
    public class AppEventMetaData
    {
        [DataMember(Name = "token")]
        public string Token { get; set; }
    }
}
