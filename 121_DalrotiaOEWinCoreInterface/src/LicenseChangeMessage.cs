using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore.Interface
{
    /// <summary>
    /// Payload naming the device, component and new licence type of a change.
    /// </summary>
    [DataContract]
    public class LicenseChangeMessage
    {
        public LicenseChangeMessage(string deviceId, string componentCode, string licenseType)
        {
            DeviceId = deviceId;
            ComponentCode = componentCode;
            LicenseType = licenseType;
        }

        /// <summary>
        /// The ID of the device which license has changed
        /// </summary>
        [DataMember(Name = "deviceId")]
        public string DeviceId { get; set; }

        /// <summary>
        /// The code of the component which license has changed
        /// </summary>
        [DataMember(Name = "componentCode")]
        public string ComponentCode { get; set; }

        /// <summary>
        /// The new type of the license
        /// </summary>
        [DataMember(Name = "licenseType")]
        public string LicenseType { get; set; }
    }
}
