/*
 * Data contract named windows-services that pairs a service name with its status, both as plain
 * strings.
 */
using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes
{
    [DataContract(Name = "windows-services")]
    public class WindowsServiceState
    {
        [DataMember(Name = "status")]
        public string Status { get; set; }

        [DataMember(Name = "service_name")]
        public string ServiceName { get; set; }
    }
}
