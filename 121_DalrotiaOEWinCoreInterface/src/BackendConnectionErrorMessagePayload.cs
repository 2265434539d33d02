/*
 * Error payload holding a single BackendMessageError value under the JSON key code.
 */
using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore.Interface
{
    [DataContract]
    public class BackendConnectionErrorMessagePayload
    {
        [DataMember(Name = "code")]
        public BackendMessageError Code { get; set; }
    }
}
