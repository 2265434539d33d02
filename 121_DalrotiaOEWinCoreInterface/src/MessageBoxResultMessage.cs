/*
 * Reply to a message box request: MessageId matches the request's id, and UserChoice holds the
 * dialog result the user picked.
 */
using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore.Interface
{
    [DataContract]
    public class MessageBoxResultMessage
    {
        [DataMember]
        public int MessageId { get; set; }
        [DataMember]
        public MessageBoxMessage.DialogResult UserChoice { get; set; }
    }
}
