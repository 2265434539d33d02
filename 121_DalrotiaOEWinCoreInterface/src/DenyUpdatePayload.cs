using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore.Interface
{
    /// <summary>
    /// Payload for a rejected content update; Reason holds a short code.
    /// </summary>
    [DataContract]
    public class DenyUpdatePayload
    {
        /// <summary>
        /// The reason the content update has been rejected.
        /// E.g., "dat-conversion-script" when the DAT conversion script has failed.
        /// </summary>
        [DataMember(Name = "reason")]
        public string Reason { get; set; }
    }
}
