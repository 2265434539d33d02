/*
 * Serializable result of sending a message: a success flag and an error text. The one-argument
 * constructor sets the error text to an empty string.
 */
using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore.Interface
{
    [DataContract]
    public class SendMessageResult
    {
        public SendMessageResult(bool success) : this(success, string.Empty)
        {
        }

        public SendMessageResult(bool success, string message)
        {
            this.Success = success;
            this.ErrorMessage = message;
        }

        [DataMember]
        public bool Success { get; set; }

        [DataMember]
        public string ErrorMessage { get; set; }
    }
}
