/*
 * JSON data contract describing a failed service deployment: the service, a string error code, the
 * bundle, the device, the app and a unique service id.
 */
using System.Runtime.Serialization;

// ReSharper disable once CheckNamespace
namespace Dalrotia.OE.WinCore.Interface
{
    [DataContract]
    public class ServiceDeploymentErrorMessage
    {
        /// <summary>
        /// The empty constructor lets callers fill the object through property setters alone.
        /// </summary>
        public ServiceDeploymentErrorMessage () { }

        /// <summary>
        /// The arguments come in a different order than the members are declared; uniqueServiceId
        /// comes last and is written under "svcId".
        /// </summary>
        public ServiceDeploymentErrorMessage(string service, string errorCode, string bundleId, string deviceId, string appId, string uniqueServiceId)
        {
            Service = service;
            ErrorCode = errorCode;
            BundleId = bundleId;
            DeviceId = deviceId;
            AppId = appId;
            UniqueServiceId = uniqueServiceId;
        }

        [DataMember(Name = "svcId")]
        public string UniqueServiceId { get; set; }

        [DataMember(Name = "svc")]
        public string Service { get; set; }

        /// <summary>
        /// Unlike the deploy status message, the error code here is a string.
        /// </summary>
        [DataMember(Name = "errorCode")]
        public string ErrorCode { get; set; }

        [DataMember(Name = "bundleId")]
        public string BundleId { get; set; }

        [DataMember(Name = "deviceId")]
        public string DeviceId { get; set; }

        [DataMember(Name = "appId")]
        public string AppId { get; set; }
    }
}
