/*
 * Event data carrying a received message's command and text, both settable.
 */
using System;

namespace Dalrotia.OE.Communicator.Interface
{
    public class SecureConnectionMessageReceivedEventArgs: EventArgs
    {
        public string Message { get; set; }
        public string Command { get; set; }
    }
}
