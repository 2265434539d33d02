/*
 * Data contract pairing a device identifier with its service statuses, serialized as deviceid and
 * services.
 */
using System.Runtime.Serialization;

namespace Dalrotia.OE.ServiceHost
{
    [DataContract]
    public class ComputerAndServicesInfo
    {
        [DataMember(Name = "deviceid")]
        public string DeviceId { get; set; }

        [DataMember(Name = "services")]
        public WinCore.Interface.DeviceStatus Services { get; set; }
    }
}
