/*
 * JSON data contract for one event logged by a service: its source module, type, title, message,
 * language, date and parameter list.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore.Interface
{
    [DataContract]
    public class ServiceEvent
    {
        /// <summary>
        /// The members start at 1, so the enum's default value 0 is not a named member. No property
        /// in this class uses the enum; Type is a plain string.
        /// </summary>
        public enum MessageType
        {
            Info = 1,
            Warning = 2,
            Error = 3,
            Infected = 4
        }

        /// <summary>
        /// This has no DataMember attribute, so the data contract serializer neither writes nor
        /// reads it.
        /// </summary>
        public long EventId { get; set; }

        [DataMember(Name = "serviceName")]
        public string ServiceName { get; set; }

        [DataMember(Name = "global")]
        public int Global { get; set; }

        [DataMember(Name = "language")]
        public string Language { get; set; }

        [DataMember(Name = "date")]
        public int Date { get; set; }

        /// <summary>
        /// The wire key is "moduleId", paired with Source, which is sent as "module".
        /// </summary>
        [DataMember(Name = "moduleId")]
        public long SourceId { get; set; }

        [DataMember(Name = "module")]
        public string Source { get; set; }

        [DataMember(Name = "typeId")]
        public long TypeId { get; set; }

        [DataMember(Name = "type")]
        public string Type { get; set; }

        /// <summary>
        /// Sent as "titleId", together with Action as "title". ActionStringId on the next member is
        /// not serialized.
        /// </summary>
        [DataMember(Name = "titleId")]
        public int ActionId { get; set; }

        public int ActionStringId { get; set; }

        [DataMember(Name = "title")]
        public string Action { get; set; }

        [DataMember(Name = "messageId")]
        public long MessageId { get; set; }

        [DataMember(Name = "message")]
        public string Message { get; set; }

        [DataMember(Name = "parameters")]
        public List<string> Parameters { get; set; }
    }
}
