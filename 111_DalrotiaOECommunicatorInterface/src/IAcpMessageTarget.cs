using System;
using Dalrotia.Acp.Messages;
using Dalrotia.OE.WinCore.Interface;
using Message = Dalrotia.Acp.Messages.Message;

namespace Dalrotia.OE.Communicator.Interface
{
    /// <summary>
    /// Target for sending ACP messages to the server; each overload returns a result rather than
    /// throwing for a failed send.
    /// </summary>
    public interface IAcpMessageTarget
    {
        event EventHandler<MessageReceivedEventArgs<Message>> MessageReceived;

        /// <summary>
        /// Raised when the server asks the client to repeat a query.
        /// </summary>
        event EventHandler<EventArgs> ServerRepeatQueryReceived;

        /// <summary>
        /// Sends ACP request to server.
        /// </summary>
        /// <param name="request">Request acp message</param>
        /// <returns>result of the send operation</returns>
        SendMessageResult SendMessage(Request request);

        /// <summary>
        /// Sends ACP response message to server.
        /// </summary>
        /// <param name="response">Response acp message</param>
        /// <returns>result of the send operation</returns>
        SendMessageResult SendMessage(Response response);

        /// <summary>
        /// Sends ACP notification message to server.
        /// </summary>
        /// <param name="notification">Notification acp message</param>
        /// <returns>result of the send operation</returns>
        SendMessageResult SendMessage(Notification notification);
    }
}
