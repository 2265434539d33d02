/*
 * JSON:API document whose "data" member is a single resource with attributes of type T.
 */
using System.Runtime.Serialization;

namespace Dalrotia.Acp.Messages.JsonApi {
    [DataContract]
    public class SingleResourceDocument<T> : Document {
        [DataMember(Name = "data")]
        public Resource<T> Data { get; set; }
    }
}
