/*
 * Receives messages pushed back over a WCF duplex callback and routes them to registered handlers.
 * A response whose Id matches a handler registered through RegisterResponseHandler goes to that
 * handler alone, and nothing further happens. Every other message goes to each handler whose
 * registered prefix equals the command, and is then raised through MessageReceivedEventHandler.
 * Both handler tables are locked because callbacks may run on several threads at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.WinCore.Utility
{
    /// <summary>
    /// Multiple concurrency lets callbacks overlap, and with UseSynchronizationContext off they run
    /// on pool threads instead of being marshalled to the UI thread.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class CommunicatorCallbacksClient : ICommunicatorCallbacks
    {
        private readonly Dictionary<string, IMessageHandler> responseHandlers = new Dictionary<string, IMessageHandler>();
        private readonly List<MessageMap> messageHandlers = new List<MessageMap>();

        public event EventHandler<MessageReceivedEventArgs<Message>> MessageReceivedEventHandler;

        public void RegisterResponseHandler(Message message, IMessageHandler messageHandler)
        {
            if (message.Id != null && messageHandler != null)
            {
                lock (responseHandlers)
                {
                    // Dictionary.Add throws ArgumentException if a handler is already registered
                    // for this message Id.
                    responseHandlers.Add(message.Id, messageHandler);
                }
            }
        }

        public void RegisterMessageHandler(IMessageHandler messageHandler, string messagePrefix, string targetUserSid)
        {
            lock (messageHandlers)
            {
                // Duplicates are detected by handler and prefix only, so registering the same pair
                // again with a different user SID is silently ignored.
                if (messageHandlers.Any(map => map.MessageHandler.Equals(messageHandler) && map.MessagePrefix.Equals(messagePrefix)))
                {
                    return;
                }

                messageHandlers.Add(new MessageMap { MessageHandler = messageHandler, MessagePrefix = messagePrefix, UserSid = targetUserSid });
            }
        }

        public void MessageReceived(string command, string message, Session session, MessageAcl messageAcl)
        {
            Message deserializedMessage = MessageSerializer.DeSerializeMessage(command, message);

            if (deserializedMessage.MessageType == Message.Type.RESPONSE)
            {
                bool handled = TryHandleResponse(deserializedMessage.Id, command, message);
                if (handled)
                {
                    return;
                }
            }

            HandleMessage(command, message, session, messageAcl);

            if (MessageReceivedEventHandler != null)
            {
                MessageReceivedEventHandler(this, new MessageReceivedEventArgs<Message>(deserializedMessage));
            }
        }

        private IEnumerable<MessageMap> GetMessageMapCollection(string command)
        {
            lock (messageHandlers)
            {
                // Matching is by exact equality with the command, and the result is copied into a
                // list so that handlers run outside the lock.
                return messageHandlers.Where(map => map.MessagePrefix.Equals(command)).ToList();
            }
        }

        private bool TryHandleResponse(string messageId, string command, string message)
        {
            IMessageHandler responseHandler = null;
            bool found;
            lock (responseHandlers)
            {
                // A null Id, or an Id with no registered handler, makes this false, and the
                // message then falls through to the prefix handlers.
                found = messageId != null && responseHandlers.TryGetValue(messageId, out responseHandler) && responseHandlers.Remove(messageId);
            }

            if (found)
            {
                responseHandler.HandleMessage(command, message, null, MessageAcl.ALL_USERS);
                // Removal happens before the handler runs, so each handler runs at most once.
                return true;
            }

            return false;
        }

        private void HandleMessage(string command, string message, Session session, MessageAcl messageAcl)
        {
            IEnumerable<MessageMap> collection = GetMessageMapCollection(command);

            foreach (MessageMap messageMap in collection)
            {
                messageMap.MessageHandler.HandleMessage(command, message, session, messageAcl);
            }
        }
    }
}
