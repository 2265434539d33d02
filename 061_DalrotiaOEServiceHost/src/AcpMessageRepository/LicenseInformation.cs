/*
 * License data contract that adds days left and app information, under the days_left and app
 * member names, to LicenseBase.
 */
using Dalrotia.Acp.Resources.Common;
using System.Runtime.Serialization;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    [DataContract]
    public class LicenseInformation : LicenseBase
    {
        [DataMember(Name = "days_left")]
        public int DaysLeft { get; set; }

        [DataMember(Name = "app")]
        public AppInformation App { get; set; }
    }
}
