/*
 * JSON data contract for a successful deployment; it holds only the service id, set by the
 * constructor and serialized as "serviceId".
 */
using System.Runtime.Serialization;

// ReSharper disable once CheckNamespace
namespace Dalrotia.OE.WinCore.Interface
{
    [DataContract]
    public class ServiceDeploymentSuccessMessage
    {
        public ServiceDeploymentSuccessMessage(string serviceId)
        {
            ServiceId = serviceId;
        }

        [DataMember(Name = "serviceId")]
        public string ServiceId { get; set; }
    }
}
