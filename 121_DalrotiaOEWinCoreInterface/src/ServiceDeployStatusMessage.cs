/*
 * JSON data contract reporting a service deployment's state for one device, with optional progress
 * and error code and the partner and product. The C# names differ from some wire names:
 * ServiceName goes out as "svc", ErrorCode as "code" and ProductAcronym as "appId".
 */
using System.Runtime.Serialization;

// ReSharper disable CheckNamespace
namespace Dalrotia.OE.WinCore.Interface
{
    /// <summary>
    /// Message payload for the SVC.DEPLOY.STATUS message
    /// </summary>
    [DataContract]
    public partial class ServiceDeployStatusMessage
    {
        /// <summary>
        /// The constructor sets every member except Progress, which stays null unless a caller
        /// assigns it.
        /// </summary>
        public ServiceDeployStatusMessage(string deviceId, string serviceName, string state, int? errorCode, string partnerId, string productAcronym)
        {
            DeviceId = deviceId;
            ServiceName = serviceName;
            State = state;
            ErrorCode = errorCode;
            PartnerId = partnerId;
            ProductAcronym = productAcronym;
        }

        [DataMember(Name = "deviceId")]
        public string DeviceId { get; set; }

        [DataMember(Name = "svc")]
        public string ServiceName { get; set; }

        [DataMember(Name = "state")]
        public string State { get; set; }

        /// <summary>
        /// Being nullable lets a status be sent with no progress value at all.
        /// </summary>
        [DataMember(Name = "progress")]
        public int? Progress { get; set; }

        [DataMember(Name = "code")]
        public int? ErrorCode { get; set; }

        [DataMember(Name = "partnerId")]
        public string PartnerId { get; set; }

        /// <summary>
        /// ProductAcronym is serialized under the key "appId".
        /// </summary>
        [DataMember(Name = "appId")]

        public string ProductAcronym { get; set; }
    }
}
