using System.Runtime.Serialization;
using System.Collections.Generic;

namespace Dalrotia.OE.WinCore.Interface
{
    /// <summary>
    /// Antivirus section of the update-check payload; the DataMember names are the wire keys, so
    /// renaming a property is safe but changing a Name breaks the receiver.
    /// </summary>
    [DataContract]
    public class CheckUpdateAntivirusService
    {
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="Dalrotia.OE.WinCore.Interface.CheckUpdateAntivirusService"/> class.
        /// </summary>
        public CheckUpdateAntivirusService()
        {
            // About and the status dictionary start non-null so callers can fill them in without a
            // null check; Services is left null until assigned.
            this.About = new CheckUpdateAntivirusServiceAbout();
            // Values are typed as object, so any serializable value can be stored under a key; the
            // receiver must tolerate mixed value types.
            this.AvStatusLastScan = new Dictionary<string, object>();
        }

        /// <summary>
        /// About
        /// </summary>
        [DataMember(Name = "about")]
        public CheckUpdateAntivirusServiceAbout About { get; set; }

        /// <summary>
        /// AV scan status
        /// </summary>
        [DataMember(Name = "status")]
        public Dictionary<string, object> AvStatusLastScan { get; set; }

        /// <summary>
        /// Services status
        /// </summary>
        [DataMember(Name = "svc")]
        public CheckUpdateAntivirusServicesStatusData Services { get; set; }
    }

    /// <summary>
    /// Header "about"
    /// </summary>
    [DataContract]
    public class CheckUpdateAntivirusServiceAbout
    {
        /// <summary>
        /// Product ID
        /// </summary>
        [DataMember(Name = "prodid")]
        public string ProdID { get; set; }

        /// <summary>
        /// License type
        /// </summary>
        [DataMember(Name = "lictype")]
        public string LicType { get; set; }

        /// <summary>
        /// VDF Last update
        /// </summary>
        [DataMember(Name = "vdate")]
        public string VDFLastUpdate { get; set; }
        
        /// <summary>
        /// VDF version
        /// </summary>
        [DataMember(Name = "vver")]
        public string VDFVersion { get; set; }
        
        /// <summary>
        /// Antivirus version
        /// </summary>
        [DataMember(Name = "pver")]
        public string AVProductVersion { get; set; }
    }

    /// <summary>
    /// Services status
    /// </summary>
    [DataContract]
    public class CheckUpdateAntivirusServicesStatusData
    {
        /// <summary>
        /// Real Time Protection Service status
        /// In case there are multiple coexisting Antiviruses, this contains state of the current Antivirus.
        /// </summary>
        [DataMember(Name = "guard")]
        public int GuardStatus { get; set; }
        
        /// <summary>
        /// WebGuard Service status
        /// </summary>
        [DataMember(Name = "webguard")]
        public int WebGuardStatus { get; set; }
        
        /// <summary>
        /// Firewall Service status
        /// </summary>
        [DataMember(Name = "firewall")]
        public int FirewallStatus { get; set; }
        
        /// <summary>
        /// Mailguard Service status
        /// </summary>
        [DataMember(Name = "mailguard")]
        public int MailguardStatus { get; set; }

        /// <summary>
        /// Systray status
        /// </summary>
        [DataMember(Name = "umbrella")]
        public int SystrayStatus { get; set; }
    }
}
