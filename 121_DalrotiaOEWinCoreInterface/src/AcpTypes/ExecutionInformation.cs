/*
 * Carries a single uri string, serialized under the key "uri".
 */
using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore.Interface.AcpTypes
{
    [DataContract]
    public class ExecutionInformation
    {
        [DataMember(Name = "uri")]
        public string Uri { get; set; }
    }
}
