/*
 * Data contract for a routed message: host, path and verb strings, an untyped object payload, and
 * a payload_type string carried alongside it.
 */
using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes
{
    [DataContract]
    public class StatusInformationMessage
    {
        [DataMember(Name = "host")]
        public string Host { get; set; }

        [DataMember(Name = "path")]
        public string Path { get; set; }

        [DataMember(Name = "verb")]
        public string Verb { get; set; }

        [DataMember(Name = "payload")]
        public object Payload { get; set; }

        [DataMember(Name = "payload_type")]
        public string PayloadType { get; set; }
    }
}
