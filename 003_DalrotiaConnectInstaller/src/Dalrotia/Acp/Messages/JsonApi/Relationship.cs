/*
 * Resource identifier inside a JSON:API relationship, mapped from its "type" and "id" members.
 */
using System.Runtime.Serialization;

namespace Dalrotia.Acp.Messages.JsonApi {
    [DataContract]
    public class Relationship {
        [DataMember(Name = "type")]
        public string Type { get; set; }
        [DataMember(Name = "id")]
        public string Id { get; set; }
    }
}
