/*
 * Data contract named device-information carrying one device id under the hyphenated key
 * device-id.
 */
using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes
{
    [DataContract(Name = "device-information")]
    public class DeviceInformationData
    {
        [DataMember(Name = "device-id")]
        public string DeviceId { get; set; }
    }
}
