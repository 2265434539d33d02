/*
 * Error payload naming a service and a message text, serialized under the one-letter keys s and m;
 * the constructor fills both.
 */
using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore.Interface
{
    [DataContract]
    public class ApplicationOpenErrorMessage
    {
        public ApplicationOpenErrorMessage(string serviceIdentifier, string message)
        {
            Service = serviceIdentifier;
            Message = message;
        }

        [DataMember(Name = "s")]
        public string Service { get; set; }

        [DataMember(Name = "m")]
        public string Message { get; set; }
    }
}
