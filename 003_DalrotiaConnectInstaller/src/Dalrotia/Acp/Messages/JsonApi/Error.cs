/*
 * One JSON:API error object mapped from "title", "detail" and "code"; Document uses title and
 * detail to build its message.
 */
using System.Runtime.Serialization;

namespace Dalrotia.Acp.Messages.JsonApi {
    [DataContract]
    public class Error {
        [DataMember(Name = "title")]
        public string Title { get; set; }
        [DataMember(Name = "detail")]
        public string Detail { get; set; }
        [DataMember(Name = "code")]
        public string Code { get; set; }
    }
}
