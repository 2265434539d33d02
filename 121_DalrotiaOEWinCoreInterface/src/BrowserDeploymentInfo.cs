using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore.Interface
{
    /// <summary>
    /// Deployment details for a browser; the keys in Value depend on Type.
    /// </summary>
    [DataContract]
    public class BrowserDeploymentInfo
    {
        /// <summary>
        /// Type of the deployment. Can be:
        /// - "file_system_path" (value in accordance to Dalrotia.Acp.Resources.DeploymentType.FileSystemPath)
        /// - "remote_location_windows" (value in accordance to Dalrotia.Acp.Resources.DeploymentType.RemoteLocationWindows)
        /// </summary>
        [DataMember(Name = "type")]
        public string Type { get; set; }

        /// <summary>
        /// Deployment info with key/value pairs.
        /// </summary>
        [DataMember(Name = "value")]
        public Dictionary<string, string> Value { get; set; }
    }
}
