/*
 * JSON data contract for a request to deploy a service bundle. It names the bundle, where it is
 * downloaded from and deployed from, and the target device and partner, each under a camelCase
 * wire name.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

// ReSharper disable once CheckNamespace
namespace Dalrotia.OE.WinCore.Interface
{
    [DataContract]
    public class ServiceDeployRequestPayload
    {
        [DataMember(Name = "bundleId")]
        public string BundleId { get; set; }

        [DataMember(Name = "downloadSource")]
        public string DownloadSource { get; set; }

        [DataMember(Name = "deploySource")]
        public string DeploySource { get; set; }

        [DataMember(Name = "deviceId")]
        public string DeviceId { get; set; }

        [DataMember(Name = "partnerId")]
        public string PartnerId { get; set; }

        /// <summary>
        /// Free-form string pairs sent as a JSON object under "customProperties". The property is
        /// never initialized here, so it is null unless a caller sets it.
        /// </summary>
        [DataMember(Name = "customProperties")]
        public IDictionary<string, string> CustomProperties { get; set; }
    }
}
