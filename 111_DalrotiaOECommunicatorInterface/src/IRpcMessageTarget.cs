/*
 * Contract for the RPC channel: a request returning a reply Message, a send reporting
 * SendMessageResult, and a received-message event.
 */
using System;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.Communicator.Interface
{
    public interface IRpcMessageTarget
    {
        Message ExecuteRequest(Message msg);

        SendMessageResult SendMessage(MessageInformation msg);

        event EventHandler<SecureConnectionMessageReceivedEventArgs> MessageReceived;
    }
}
