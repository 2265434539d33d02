/*
 * JSON:API document whose "data" member is a list of resources with attributes of type T.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dalrotia.Acp.Messages.JsonApi {
    [DataContract]
    public class CollectionResourceDocument<T> : Document {
        [DataMember(Name = "data")]
        public List<Resource<T>> Data { get; set; }
    }
}
