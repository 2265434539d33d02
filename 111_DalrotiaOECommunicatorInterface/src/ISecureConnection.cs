/*
 * Contract for a WebSocket4Net-based connection. It sends already-serialized strings and reports
 * whether it is open or closed. It raises separate events for raw RPC frames, ACP messages, server
 * repeat queries, opening and closing.
 */
using System;
using Dalrotia.OE.WinCore.Interface;
using WebSocket4Net;

namespace Dalrotia.OE.Communicator.Interface
{
    public interface ISecureConnection
    {
        event EventHandler<WebSocket4Net.MessageReceivedEventArgs> RpcMessageReceived;
        event EventHandler<MessageReceivedEventArgs<Acp.Messages.Message>> AcpMessageReceived;
        event EventHandler<EventArgs> ServerRepeatQueryReceived;
        event EventHandler Closed;
        event EventHandler Opened;
 
        Boolean IsOpen();
        void Close();
        Boolean IsClosed();
        SendMessageResult SendMessage(String serializedMessage);
    }
}
