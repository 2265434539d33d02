/*
 * Routes JSON messages to handlers and matches requests with their responses. Each dispatch
 * deserializes the message to learn whether it is a request, response or notification. For a
 * request, the handler is recorded in the response handler list, which returns a new id; that id
 * replaces the message's id before the message goes to the registered handlers. When the reply
 * arrives, the handlers stored under that id receive it with their original id restored, and the
 * entry is removed. Unmatched responses and all notifications go to the general handler list, and
 * the Synchronous or Asynchronous option is passed along to decide the threading.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Security.Authentication;
using System.ServiceModel;
using System.Threading;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;
using ServiceStack.Text;

namespace Dalrotia.OE.Communicator
{
    [Export(typeof(IMessageBroker))]
    public class MessageBroker : IMessageBroker
    {
        private readonly WinCore.Lazy<ILogger> logger = new WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);
        private readonly IMessageHandlerList messageHandlers;
        private readonly IResponseMessageHandlerList responseMessageHandlers;

        [ImportingConstructor]
        public MessageBroker(IMessageHandlerList messageHandlerList, IResponseMessageHandlerList responseMessageHandlers)
        {
            this.responseMessageHandlers = responseMessageHandlers;
            messageHandlers = messageHandlerList;
        }

        public IMessageHandlerList MessageHandlers
        {
            get { return messageHandlers; }
        }

        public void RegisterMessageHandler(IMessageHandler messageHandler, string messagePrefix, string targetUserSid)
        {
            MessageHandlers.Add(messageHandler, messagePrefix, targetUserSid);
        }

        public void RegisterMessageHandler(Action<Message, Session, MessageAcl> handler, string messagePrefix, string targetUserSid)
        {
            // The delegate is wrapped in an IMessageHandler so it can be stored like any other
            // handler.
            IMessageHandler messageHandler = ActionMessageHandler.CreateAndRememberMessageHandler(handler);
            RegisterMessageHandler(messageHandler, messagePrefix, targetUserSid);
        }

        /// <summary>
        /// Removal needs the handler instance used at registration. A delegate registered through
        /// the Action overload is wrapped, so the delegate itself cannot be passed here.
        /// </summary>
        public void UnregisterMessageHandler(IMessageHandler messageHandler, string messagePrefix)
        {
            MessageHandlers.Remove(messageHandler, messagePrefix);
        }

        public void DispatchMessage(string id, IMessageHandler messageHandler, string command, string jsonMessage, Session session, string targetUserSid, MessageAcl messageAcl)
        {
            DispatchMessage(id, messageHandler, command, jsonMessage, session, targetUserSid, messageAcl, HandleMessageOption.Synchronous);
        }

        public void DispatchMessageAsync(string id, IMessageHandler messageHandler, string command, string jsonMessage, Session session, string targetUserSid, MessageAcl messageAcl)
        {
            DispatchMessage(id, messageHandler, command, jsonMessage, session, targetUserSid, messageAcl, HandleMessageOption.Asynchronous);
        }

        public void DispatchResponseAsync(Message message, Session session)
        {
            // Responses carry no handler and skip the ACL check. The serialized message goes back
            // through DispatchMessage, which reads its type again rather than assuming it is a
            // response.
            DispatchMessageAsync(message.Id, null, message.Command, MessageSerializer.SerializeMessage(message), session, null, MessageAcl.CheckDisabled);
        }

        public void DispatchResponseAsync(Message message, Session session, string targetUserSid)
        {
            DispatchMessageAsync(message.Id, null, message.Command, MessageSerializer.SerializeMessage(message), session, targetUserSid, MessageAcl.CheckDisabled);
        }

        public void DispatchRequestAsync(Message message, Session session, IMessageHandler messageHandler)
        {
            DispatchRequestAsync(message, session, messageHandler, null, MessageAcl.CheckDisabled);
        }

        public void DispatchRequestAsync(Message message, Session session, IMessageHandler messageHandler, string targetUserSid)
        {
            DispatchRequestAsync(message, session, messageHandler, targetUserSid, MessageAcl.CheckDisabled);
        }

        public void DispatchRequestAsync(Message message, Session session, IMessageHandler messageHandler, string targetUserSid, MessageAcl messageAcl)
        {
            // Unlike the other Dispatch*Async methods, this goes straight to HandleRequest without
            // reading the message type. The given handler is therefore registered for a reply
            // whatever type the message declares.
            HandleRequest(message.Id, messageHandler, message.Command, MessageSerializer.SerializeMessage(message), session, targetUserSid, messageAcl, HandleMessageOption.Asynchronous);
        }

        public void DispatchNotificationAsync(Message message, Session session, string targetUserSid)
        {
            DispatchMessageAsync(message.Id, null, message.Command, MessageSerializer.SerializeMessage(message), session, targetUserSid, MessageAcl.CheckDisabled);
        }

        public void DispatchNotificationAsync(Message message, Session session)
        {
            DispatchMessageAsync(message.Id, null, message.Command, MessageSerializer.SerializeMessage(message), session, null, MessageAcl.CheckDisabled);
        }

        /// <summary>
        /// GetMessageType deserializes the whole JSON just to read its type. A type outside the
        /// three cases is dropped without any handling or logging.
        /// </summary>
        private void DispatchMessage(string id, IMessageHandler messageHandler, string command, string jsonMessage, Session session, string targetUserSid, MessageAcl messageAcl, HandleMessageOption handleMessageOption)
        {
            Message.Type messageType = GetMessageType(jsonMessage);

            switch (messageType)
            {
                case Message.Type.Request:
                    HandleRequest(id, messageHandler, command, jsonMessage, session, targetUserSid, messageAcl, handleMessageOption);
                    break;

                case Message.Type.Response:
                    HandleResponse(id, command, jsonMessage, session, targetUserSid, messageAcl, handleMessageOption);
                    break;

                case Message.Type.Notification:
                    HandleNotification(command, jsonMessage, session, targetUserSid, messageAcl, handleMessageOption);
                    break;
            }
        }

        private void HandleRequest(string id, IMessageHandler messageHandler, string command, string jsonMessage, Session session, string targetUserSid, MessageAcl messageAcl, HandleMessageOption handleMessageOption)
        {
            // Registers messageHandler for the reply and swaps in the id returned by the response
            // handler list, so HandleResponse can match the reply later. With AddItToTheMessage
            // the id is written even when the message had no id field.
            jsonMessage = GenerateIdAndAddItToTheMessage(id, messageHandler, jsonMessage, IdNotSetBehaviour.AddItToTheMessage);
            messageHandlers.Handle(command, jsonMessage, session, targetUserSid, messageAcl, handleMessageOption);
        }

        private void HandleNotification(string command, string jsonMessage, Session session, string targetUserSid, MessageAcl messageAcl, HandleMessageOption handleMessageOption)
        {
            messageHandlers.Handle(command, jsonMessage, session, targetUserSid, messageAcl, handleMessageOption);
        }

        private void HandleResponse(string id, string command, string jsonMessage, Session session, string targetUserSid, MessageAcl messageAcl, HandleMessageOption handleMessageOption)
        {
            // This local list shadows the messageHandlers field, which is why the fallback below
            // writes this.messageHandlers.
            List<MessageMap> messageHandlers = responseMessageHandlers.GetHandlers(id);

            // A response that nobody waits for (an unknown id, or one already removed) is treated
            // like any other message and goes to the general handler list.
            if (messageHandlers == null || messageHandlers.Count == 0)
            {
                this.messageHandlers.Handle(command, jsonMessage, session, targetUserSid, messageAcl, handleMessageOption);
                return;
            }

            messageHandlers.ForEach(mhe =>
                {
                    // Restores the id the requester originally used. jsonMessage is reassigned
                    // inside the loop, so each later handler gets the output of the previous
                    // replacement. If the response has no id field, it is passed on unchanged and
                    // the case is logged.
                    jsonMessage = ReplaceMessageId(jsonMessage, mhe.OriginalMessageId, IdNotSetBehaviour.NotifyAboutTheBehaviour);
                    if (handleMessageOption == HandleMessageOption.Asynchronous)
                    {
                        HandleMessageAsync(mhe.MessageHandler, command, jsonMessage, session, messageAcl);
                    }
                    else
                    {
                        HandleMessage(mhe.MessageHandler, command, jsonMessage, session, messageAcl);
                    }
                });

            // Removes the entry only after every handler has been invoked or queued. In the
            // asynchronous case those handlers may still be running.
            responseMessageHandlers.Remove(id);
        }

        private string ReplaceMessageId(string jsonMessage, string newMessageId, IdNotSetBehaviour idNotSetBehaviour)
        {
            JsonObject message = JsonObject.Parse(jsonMessage);

            if (idNotSetBehaviour == IdNotSetBehaviour.NotifyAboutTheBehaviour 
                && !message.ContainsKey("id"))
            {
                logger.Value.Info("Not able to set the new id to the message: " + jsonMessage + ". Id was not found. The message will be handled as a notification (fire and forget).");
                return jsonMessage;
            }

            // A null newMessageId sets the id field to null instead of deleting the key. Any other
            // value goes through UpdateMessageId.
            return newMessageId != null ? UpdateMessageId(message, jsonMessage, newMessageId) : RemoveMessageId(message);
        }

        private string RemoveMessageId(JsonObject message)
        {
            message["id"] = null;
            return JsonSerializer.SerializeToString(message);
        }

        private string UpdateMessageId(JsonObject deserializedMessage, string serializedMessage, string newMessageId)
        {
            // The GUID is serialized as the id value, and its text is then swapped for
            // newMessageId in the output string. newMessageId therefore appears exactly as given,
            // inside the serializer's quotes, without passing through the serializer.
            string uniquePlaceholder = GenerateUniquePlaceholder(serializedMessage);
            deserializedMessage["id"] = uniquePlaceholder;
            return JsonSerializer.SerializeToString(deserializedMessage).Replace(uniquePlaceholder, newMessageId);
        }

        private string GenerateUniquePlaceholder(string input)
        {
            string uniquePlaceholder;
            // Draws GUIDs until one does not already occur in the message, so the later Replace
            // changes only the id value.
            do
            {
                uniquePlaceholder = Guid.NewGuid().ToString();
            }
            while (input.Contains(uniquePlaceholder));
            return uniquePlaceholder;
        }

        private string GenerateIdAndAddItToTheMessage(string id, IMessageHandler messageHandler, string jsonMessage, IdNotSetBehaviour idNotSetBehaviour)
        {
            string newMessageId = responseMessageHandlers.Add(id, messageHandler);
            return ReplaceMessageId(jsonMessage, newMessageId, idNotSetBehaviour);
        }

        private Message.Type GetMessageType(string message)
        {
            Message deserializedMessage = JsonSerializer.DeserializeFromString<Message>(message);

            return deserializedMessage.MessageType;
        }

        private void HandleMessageAsync(IMessageHandler messageHandler, string command, string message, Session session, MessageAcl messageAcl)
        {
            // Nothing thrown in the work item escapes, because HandleMessage catches and logs
            // every exception.
            ThreadPool.QueueUserWorkItem(state => HandleMessage(messageHandler, command, message, session, messageAcl));
        }

        /// <summary>
        /// Every exception is caught and logged, so one failing handler neither stops the loop in
        /// HandleResponse nor ends a thread-pool thread. Disposed-object, communication and
        /// authentication errors are logged at Debug level; anything else is logged at Error level.
        /// </summary>
        private void HandleMessage(IMessageHandler messageHandler, string command, string message, Session session, MessageAcl messageAcl)
        {
            try
            {
                messageHandler.HandleMessage(command, message, session, messageAcl);
            }
            catch (ObjectDisposedException objectDisposedException)
            {
                logger.Value.Debug("HandleMessage failed. Message handler was already disposed. Removing the message handler. Command: {0}, Message: {1}, Error: {2}", command ?? "<null>", message ?? "<null>", objectDisposedException);
            }
            catch (CommunicationException communicationException)
            {
                logger.Value.Debug("HandleMessage failed. A communication error occured. Removing the message handler. Command: {0}, Message: {1}, Error: {2}", command ?? "<null>", message ?? "<null>", communicationException);
            }
            catch (AuthenticationException authenticationException)
            {
                logger.Value.Debug("HandleMessage failed. An authentication error occured. Command: {0}, Message: {1}, Error {2}", command ?? "<null>", message ?? "<null>", authenticationException);
            }
            catch (Exception ex)
            {
                logger.Value.Error(ex, "HandleMessage failed. Command: {0}, Message: {1}", command ?? "<null>", message ?? "<null>");
            }
        }
    }
}
