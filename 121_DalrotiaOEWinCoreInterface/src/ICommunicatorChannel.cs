/*
 * Extends IChannel with one event for received messages and one for server repeat queries.
 */
using System;
using Dalrotia.Acp.Endpoints;
using Dalrotia.Acp.Messages;

namespace Dalrotia.OE.WinCore.Interface
{
    public interface ICommunicatorChannel : IChannel
    {
        event EventHandler<MessageReceivedEventArgs<Dalrotia.Acp.Messages.Message>> Received;

        event EventHandler<EventArgs> ServerRepeatQueryReceived;
    }
}
