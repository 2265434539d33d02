using System.Runtime.Serialization;

namespace Dalrotia.Acp.Messages
{
    /// <summary>The first message of a pipe link: who connects, and the pipe on which it reads.</summary>
    [DataContract]
    public class HandshakeRequestData
    {
        [DataMember(Name = "host")]
        public string Host { get; set; }

        [DataMember(Name = "namedPipeName")]
        public string NamedPipeName { get; set; }
    }
}
