/*
 * Data contract for a token payload: each DataMember name maps a short JSON key, such as uid, to a
 * readable property.
 */
namespace Dalrotia.OE.WinCore
{
    using System.Runtime.Serialization;

    [DataContract]
    public class JwtPayloadData
    {
        [DataMember(Name = "uid")]
        public string UserId { get; set; }

        [DataMember(Name = "cid")]
        public string ClientId { get; set; }

        [DataMember(Name = "did")]
        public string DeviceId { get; set; }

        [DataMember(Name = "pid")]
        public string PartnerId { get; set; }

        [DataMember(Name = "cat")]
        public double Cat { get; set; }

        /// <summary>
        /// Keys absent from the JSON leave defaults: null strings, false and 0.
        /// </summary>
        [DataMember(Name = "anon")]
        public bool Anonymous { get; set; }

        [DataMember(Name = "scope")]
        public string Scope { get; set; }
    }
}
