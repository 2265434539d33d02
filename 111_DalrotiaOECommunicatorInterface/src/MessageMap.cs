/*
 * Links a Message to its handler, prefix and user SID, keeping an internal id apart from the
 * original message id.
 */
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.Communicator.Interface
{
    public class MessageMap
    {
        public IMessageHandler MessageHandler { get; set; }

        public Message Message { get; set; }

        public string MessagePrefix { get; set; }

        public string UserSid { get; set; }

        public string InternalMessageId { get; set; }

        public string OriginalMessageId { get; set; }
    }
}
