/*
 * JSON data contract carrying a single integer error code, under "code", for a failed services
 * manifest update.
 */
using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore.Interface
{
    [DataContract]
    public class ServicesManifestUpdateErrorPayload
    {
        [DataMember(Name = "code")]
        public int Code { get; set; }
    }
}
