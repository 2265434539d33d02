/*
 * Data contract named deployments that ties a service identifier and a state string to the
 * progress figures in a nested DownloadInfo.
 */
using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes
{
    [DataContract(Name = "deployments")]
    public class DeploymentInfo
    {
        [DataMember(Name = "serviceidentifier")]
        public string ServiceIdentifier { get; set; }

        [DataMember(Name = "state")]
        public string State { get; set; }

        [DataMember(Name = "download_info")]
        public DownloadInfo DownloadInfo { get; set; }
    }
}
