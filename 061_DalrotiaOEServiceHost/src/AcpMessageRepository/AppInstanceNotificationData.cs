/*
 * Data contract named "app-instances" that adds a serialized device_id member to the inherited app
 * instance data.
 */
using System.Runtime.Serialization;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    [DataContract(Name = "app-instances")]
    public class AppInstanceNotificationData : AppInstanceData
    {
        [DataMember(Name = "device_id")]
        public string DeviceId { get; set; }
    }
}
