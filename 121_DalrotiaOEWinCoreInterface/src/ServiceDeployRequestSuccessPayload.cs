/*
 * Success payload carrying a list of service strings under the key svc, with the deploy source
 * under deploySource.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore.Interface
{
    [DataContract]
    public class ServiceDeployRequestSuccessPayload
    {
        [DataMember(Name = "deploySource")]
        public string DeploySource { get; set; }

        [DataMember(Name = "svc")]
        public List<string> Services { get; set; } 
    }
}
