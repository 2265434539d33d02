/*
 * Plain property bag pairing a message handler with a target user SID, message Id, command and
 * JSON body.
 */
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.WinCore.Utility
{
    public class MessageDispatchData
    {
        public IMessageHandler MessageHandler { get; set; }

        public string TargetUserSid { get; set; }

        public string Id { get; set; }

        public string Command { get; set; }

        public string JsonMessage { get; set; }
    }
}
