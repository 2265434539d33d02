/*
 * Data contract carrying one device's hardware identifier for serialization.
 */
using System.Runtime.Serialization;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    [DataContract]
    public class Device
    {
        /// <summary>
        /// Serialized key stays "hardware_id" whatever the property is named.
        /// </summary>
        [DataMember(Name = "hardware_id")]
        public string HardwareId { get; set; }
    }
}
