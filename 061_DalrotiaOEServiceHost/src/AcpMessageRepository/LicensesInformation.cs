/*
 * Data contract holding a list of license information entries, serialized under the member name
 * license_informations.
 */
namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    using Dalrotia.Acp.Resources.ConnectClient;

    [DataContract]
    public class LicensesInformation
    {
        [DataMember(Name = "license_informations")]
        public List<LicenseInformation> LicenseInformations { get; set; }
    }
}
