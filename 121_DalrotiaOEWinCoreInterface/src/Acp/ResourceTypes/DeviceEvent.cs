/*
 * Data contract named device-events for one event: hardware id, type and date strings, plus a
 * string-to-string map of parameters. The C# property DeviceEventType maps to the event_type key.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes
{
    [DataContract(Name = "device-events")]
    public class DeviceEvent
    {
        [DataMember(Name = "hardware_id")]
        public string HardwareId { get; set; }

        [DataMember(Name = "event_type")]
        public string DeviceEventType { get; set; }

        [DataMember(Name = "event_date")]
        public string EventDate { get; set; }

        [DataMember(Name = "event_parameters")]
        public Dictionary<string, string> EventParameters { get; set; }
    }
}
