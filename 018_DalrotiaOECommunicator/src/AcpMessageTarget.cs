/*
 * Connects ACP message objects to an ISecureConnection. Each SendMessage overload serializes its
 * message to JSON with AcpMessageSerializer and logs a debug line. It then passes the string to
 * the connection and returns the connection's SendMessageResult unchanged. In the other direction,
 * the connection's AcpMessageReceived and ServerRepeatQueryReceived events are raised again with
 * this object as sender. Apart from the connection and a logger, it holds no state.
 */
using System;
using System.ComponentModel.Composition;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.Acp.Messages;
using Dalrotia.OE.WinCore.Utility;
using Message = Dalrotia.Acp.Messages.Message;

namespace Dalrotia.OE.Communicator
{
    [Export(typeof(IAcpMessageTarget))]
    public class AcpMessageTarget : IAcpMessageTarget
    {
        private readonly ISecureConnection secureConnection;
        /// <summary>
        /// The logger is created on the first access to Value, during the first send.
        /// </summary>
        private readonly Dalrotia.OE.WinCore.Lazy<ILogger> logger = new Dalrotia.OE.WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        [ImportingConstructor]
        public AcpMessageTarget(ISecureConnection secureConnection)
        {
            this.secureConnection = secureConnection;
            // The connection events are subscribed in the constructor and forwarded with
            // SafeInvoke, so a message can be relayed as soon as the object exists.
            this.secureConnection.AcpMessageReceived += OnAcpMessageReceived;
            this.secureConnection.ServerRepeatQueryReceived += OnServerRepeatQueryReceived;
        }

        public event EventHandler<MessageReceivedEventArgs<Message>> MessageReceived;
        public event EventHandler<EventArgs> ServerRepeatQueryReceived;

        private void OnServerRepeatQueryReceived(object sender, EventArgs eventArgs)
        {
            ServerRepeatQueryReceived.SafeInvoke(this, eventArgs);
        }

        private void OnAcpMessageReceived(object sender, MessageReceivedEventArgs<Message> messageReceivedEventArgs)
        {
            MessageReceived.SafeInvoke(this, messageReceivedEventArgs);
        }

        public SendMessageResult SendMessage(Request request)
        {
            string serializedMessage = AcpMessageSerializer.Instance.SerializeToJson(request);
            // The log receives the text after RemoveTokenInformation, while the connection
            // receives the full serialized string.
            logger.Value.Debug(string.Format("ACP message sent: {0}", AcpMessageFormatter.RemoveTokenInformation(serializedMessage)));
            return secureConnection.SendMessage(serializedMessage);
        }

        public SendMessageResult SendMessage(Response response)
        {
            string serializedMessage = AcpMessageSerializer.Instance.SerializeToJson(response);
            logger.Value.Debug(string.Format("ACP message sent: {0}", AcpMessageFormatter.RemoveTokenInformation(serializedMessage)));
            return secureConnection.SendMessage(serializedMessage);
        }

        public SendMessageResult SendMessage(Notification notification)
        {
            string serializedMessage = AcpMessageSerializer.Instance.SerializeToJson(notification);
            logger.Value.Debug(string.Format("ACP message sent: {0}", AcpMessageFormatter.RemoveTokenInformation(serializedMessage)));
            return secureConnection.SendMessage(serializedMessage);
        }
    }
}
