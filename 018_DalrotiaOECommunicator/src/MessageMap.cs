/*
 * A mutable record with public get/set properties that ties one message handler to a prefix, a
 * user SID and two message identifiers.
 */
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.Communicator
{
    public class MessageMap
    {
        public IMessageHandler MessageHandler { get; set; }
        public string MessagePrefix { get; set; }
        public string UserSid { get; set; }
        public string InternalMessageId { get; set; }
        public string OriginalMessageId { get; set; }
    }
}
