/*
 * Data contract for the update-check request body; each string property is serialized under the
 * lower-case name in its DataMember attribute, so renaming a property leaves the wire format
 * unchanged.
 */
namespace Dalrotia.OE.ServiceHost
{
    using System.Runtime.Serialization;

    [DataContract]
    public class CheckUpdateMessagePayload
    {
        [DataMember(Name = "agentVersion")]
        public string AgentVersion { get; set; }

        [DataMember(Name = "language")]
        public string Language { get; set; }

        [DataMember(Name = "os")]
        public string Os { get; set; }

        [DataMember(Name = "downloadSource")]
        public string DownloadSource { get; set; }

        [DataMember(Name = "deviceId")]
        public string DeviceId { get; set; }

        [DataMember(Name = "manifestChecksum")]
        public string ManifestChecksum { get; set; }
    }
}
