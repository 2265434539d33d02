/*
 * Wraps the "data" list of resource identifiers for one named relationship.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dalrotia.Acp.Messages.JsonApi {
    [DataContract]
    public class Relationships {
        [DataMember(Name = "data")]
        public List<Relationship> Data { get; set; }
    }
}
