/*
 * Data contract for a service state and display text, serialized as state and display_text.
 */
using System.Runtime.Serialization;

namespace Dalrotia.OE.Systray
{
    [DataContract]
    public class ServiceStatusData
    {
        [DataMember(Name = "state")]        
        public string State { get; set; }

        [DataMember(Name = "display_text")]
        public string DisplayText { get; set; }
    }
}
