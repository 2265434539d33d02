/*
 * Records the state of four protection modules and the tray component as plain integers under
 * short JSON keys. The constructor casts each enum to int, so the serialized form carries numeric
 * values rather than enum member names. Readers of the JSON must map the numbers back using the
 * same enum definitions.
 */
using Dalrotia.OE.AvConnector.Interface;
using System.Runtime.Serialization;

namespace Dalrotia.OE.AvConnector
{
    [DataContract]
    public class AvServicesStatusData
    {
        public AvServicesStatusData(AvModuleStatus guardStatus, AvModuleStatus webGuardStatus,
            AvModuleStatus firewallStatus, AvModuleStatus mailguardStatus, SystrayStatus systrayStatus)
        {
            GuardStatus = (int)guardStatus;
            WebGuardStatus = (int)webGuardStatus;
            FirewallStatus = (int)firewallStatus;
            MailguardStatus = (int)mailguardStatus;
            SystrayStatus = (int)systrayStatus;
        }

        [DataMember(Name = "guard")]
        public int GuardStatus { get; set; }

        [DataMember(Name = "webguard")]
        public int WebGuardStatus { get; set; }

        [DataMember(Name = "firewall")]
        public int FirewallStatus { get; set; }

        [DataMember(Name = "mailguard")]
        public int MailguardStatus { get; set; }

        /// <summary>
        /// The tray status goes out under the key "umbrella".
        /// </summary>
        [DataMember(Name = "umbrella")]
        public int SystrayStatus { get; set; }
    }
}
