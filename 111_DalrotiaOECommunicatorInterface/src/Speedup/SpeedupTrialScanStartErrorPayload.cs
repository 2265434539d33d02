using System.Runtime.Serialization;

namespace Dalrotia.OE.Communicator.Interface.Speedup
{
    /// <summary>
    /// Error reply to a trial scan start; JSON member names are camel case.
    /// </summary>
    [DataContract]
    public class SpeedupTrialScanStartErrorPayload
    {
        /// <summary>
        /// Optional device identifier that can be used in a subsequent call to Speedup.
        /// </summary>
        [DataMember(Name = "deviceId")]
        public string DeviceId { get; set; }
        [DataMember(Name = "details")]
        public string Details { get; set; }

        /// <summary>
        /// Code and Details are free strings; no fixed set of codes is defined here.
        /// </summary>
        [DataMember(Name = "code")]
        public string Code { get; set; }

        [DataMember(Name = "partnerId")]
        public string PartnerId { get; set; }
    }
}
