using System.Runtime.Serialization;

namespace Dalrotia.OE.Communicator.Interface.Speedup
{
    /// <summary>
    /// Request payload for starting a trial scan; Url and Parameters are passed as plain strings,
    /// not parsed here.
    /// </summary>
    [DataContract]
    public class SpeedupTrialScanStartPayload
    {
        /// <summary>
        /// Contains information about the protocol, hostname and endpoint of the URL
        /// </summary>
        [DataMember(Name = "url")]
        public string Url { get; set; }

        /// <summary>
        /// Contains information about the locale, utm_campaign, funnel step and more.
        /// </summary>
        [DataMember(Name = "parameters")]
        public string Parameters { get; set; }
    }
}
