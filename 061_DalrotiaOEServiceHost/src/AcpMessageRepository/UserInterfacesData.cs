/*
 * Carries a user SID, serialized under the "usersid" key, as request attributes.
 */
using System.Runtime.Serialization;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    [DataContract]
    public class UserInterfacesData
    {
        [DataMember(Name = "usersid")]
        public string UserSid { get; set; }
    }
}
