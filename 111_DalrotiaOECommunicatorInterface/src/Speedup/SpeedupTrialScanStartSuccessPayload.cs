using System.Runtime.Serialization;
using ServiceStack.Text;

namespace Dalrotia.OE.Communicator.Interface.Speedup
{
    /// <summary>
    /// Success reply; the trial result is kept as an untyped ServiceStack JsonObject so its shape
    /// can vary.
    /// </summary>
    [DataContract]
    public class SpeedupTrialScanStartSuccessPayload
    {
        /// <summary>
        /// Optional device identifier that can be used in a subsequent call to Speedup.
        /// </summary>
        [DataMember(Name = "deviceId")]
        public string DeviceId { get; set; }

        /// <summary>
        /// The Speedup Trial result as plain JSON
        /// </summary>
        [DataMember(Name = "speedupTrial")]
        public JsonObject SpeedupTrial { get; set; }

        /// <summary>
        /// PartnerId is serialized as "partnerId", matching the error payload.
        /// </summary>
        [DataMember(Name = "partnerId")]
        public string PartnerId { get; set; }
    }
}
