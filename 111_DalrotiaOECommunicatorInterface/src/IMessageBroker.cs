/*
 * Contract for registering handlers by message prefix and optional target user SID, and for
 * dispatching requests, responses, notifications and raw JSON messages to them. IdNotSetBehaviour
 * lists choices for a message that has no id.
 */
using System;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.Communicator.Interface
{
    public interface IMessageBroker
    {
        /// <summary>
        /// A handler may be an IMessageHandler or a delegate, and targetUserSid defaults to null.
        /// Unregistering accepts only the IMessageHandler form and takes no SID.
        /// </summary>
        void RegisterMessageHandler(IMessageHandler messageHandler, string messagePrefix, string targetUserSid = null);
        void RegisterMessageHandler(Action<Message, Session, MessageAcl> handler, string messagePrefix, string targetUserSid = null);
        void UnregisterMessageHandler(IMessageHandler messageHandler, string messagePrefix);
        void DispatchResponseAsync(Message message, Session session);
        void DispatchResponseAsync(Message message, Session session, string targetUserSid);
        void DispatchRequestAsync(Message message, Session session, IMessageHandler messageHandler);
        void DispatchRequestAsync(Message message, Session session, IMessageHandler messageHandler, string targetUserSid);
        void DispatchRequestAsync(Message message, Session session, IMessageHandler messageHandler, string targetUserSid, MessageAcl messageAcl);
        void DispatchNotificationAsync(Message message, Session session);
        void DispatchNotificationAsync(Message message, Session session, string targetUserSid);
        /// <summary>
        /// Raw form with id, command and JSON text passed separately. messageAcl defaults to
        /// MessageAcl.User when omitted.
        /// </summary>
        void DispatchMessage(string messageId, IMessageHandler messageHandler, string command, string jsonMessage, Session session, string targetUserSid, MessageAcl messageAcl = MessageAcl.User);
        void DispatchMessageAsync(string messageId, IMessageHandler messageHandler, string command, string jsonMessage, Session session, string targetUserSid, MessageAcl messageAcl = MessageAcl.User);
    }

    /// <summary>
    /// Create is 0, so it is the default value.
    /// </summary>
    public enum IdNotSetBehaviour
    {
        /// <summary>
        /// Create a message id automatically.
        /// </summary>
        Create,

        /// <summary>
        /// Ignore the message id.
        /// </summary>
        Ignore,
        // Members the code uses that the enum lacked.
        AddItToTheMessage, NotifyAboutTheBehaviour
    }
}
