// Data types of this assembly that its classes and the service host use (first commit lacks them).
using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore
{
    /// <summary>A home router as the backend's /v2/iot-devices keeps it.</summary>
    [DataContract(Name = "iot-devices")]
    public class IoTDeviceData
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "mac_address")]
        public string MacAddress { get; set; }

        [DataMember(Name = "url")]
        public string Url { get; set; }

        [DataMember(Name = "is_connected")]
        public bool IsConnected { get; set; }
    }

    /// <summary>Windows Update state: automatic updates on (1) or off (0), dates as Unix times.</summary>
    [DataContract]
    public class WindowsUpdateData
    {
        [DataMember(Name = "auto_update")]
        public int AutoUpdate { get; set; }

        [DataMember(Name = "last_applied_update")]
        public long LastAppliedUpdate { get; set; }

        [DataMember(Name = "last_checked_update")]
        public long LastCheckedUpdate { get; set; }
    }
}
