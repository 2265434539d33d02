/*
 * Connects a message channel to script callback objects exposed through COM. Script text passed to
 * SendMessage is parsed as JSON and dispatched, and its reply comes back through
 * responseMessageHandler into the send-message callback. Commands registered while disconnected
 * are queued and subscribed once the connection event fires. Incoming messages reach the command
 * callback only if their command was subscribed here. Both callbacks are called by reflection on
 * their default member, with the serialized message as the only argument.
 */
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;
using ServiceStack.Text;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Dalrotia.OE.UiCore
{
    [ComVisible(true)]    
    public class ScriptingCommandHandlerWithCommunicator : ScriptingCommandHandler
    {
        private readonly ICommunicatorClientProxy communicatorClientProxy;
        private readonly ResponseMessageHandler responseMessageHandler;
        private readonly Dalrotia.OE.WinCore.Lazy<ILogger> logger = new Dalrotia.OE.WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);
        /// <summary>
        /// Commands registered before a connection exists; every access is under a lock on this
        /// list, because the connect handler drains it.
        /// </summary>
        private readonly List<string> queuedCommandsToSubscribe = new List<string>();
        /// <summary>
        /// Filter for incoming messages; registering the same command twice adds it twice, which
        /// does not change the Contains check.
        /// </summary>
        private readonly List<string> subscribedCommands = new List<string>();

        /// <summary>
        /// Script object that receives replies; while it is null, SendMessage refuses to send.
        /// </summary>
        private object responseMessageCallback;
        private object subscribedMessageCallback;

        internal string DefaultMethodName { get; set; }

        public ScriptingCommandHandlerWithCommunicator(IUriHandler uriHandler, ICommunicatorClientProxy communicatorClientProxy) : base(uriHandler)
        {
            // With InvokeMember, this name targets the object's default dispatch member, so a
            // script function object passed in as a callback is called directly.
            DefaultMethodName = "[DispID=0]";

            responseMessageHandler = new ResponseMessageHandler(ExecuteResponseMessageCallback);

            this.communicatorClientProxy = communicatorClientProxy;
            this.communicatorClientProxy.MessageReceived += OnMessageReceived;
            this.communicatorClientProxy.ConnectedToCommunicator += OnConnectedToCommunicator;
        }

        public bool SendMessage(string message)
        {
            // Returns false before parsing, since without a connection or a reply callback a
            // response would have nowhere to go.
            if (!communicatorClientProxy.IsConnectedToCommunicator || responseMessageCallback == null)
            {
                return false;
            }

            // The text must be JSON that fits Message<JsonObject>; a Command field is read for
            // logging.
            var parsedMessage = JsonSerializer.DeserializeFromString<Message<JsonObject>>(message);

            logger.Value.Debug("Send message: {0}", parsedMessage.Command);

            communicatorClientProxy.DispatchMessage(parsedMessage, responseMessageHandler: responseMessageHandler);

            return true;
        }

        public void RegisterCommand(string command)
        {
            if (communicatorClientProxy.IsConnectedToCommunicator)
            {
                logger.Value.Debug("Subscribe for message: {0}", command);
                communicatorClientProxy.SubscribeForMessage(command);
                subscribedCommands.Add(command);
                return;
            }

            // Subscription waits for OnConnectedToCommunicator, which subscribes each queued
            // command and then empties this list.
            lock (queuedCommandsToSubscribe)
            {
                queuedCommandsToSubscribe.Add(command);
            }
        }

        public void RegisterCommandCallback(object callback)
        {
            subscribedMessageCallback = callback;
        }

        public void RegisterSendMessageCallback(object callback)
        {
            responseMessageCallback = callback;
        }

        private void OnMessageReceived(object sender, MessageReceivedEventArgs<Message> args)
        {
            ExecuteSubscribedMessageCallback(args.Message);
        }

        private void OnConnectedToCommunicator(object sender, EventArgs eventArgs)
        {
            // The event can arrive while the proxy reports no connection; the queue is then kept
            // for a later connect event.
            if (!communicatorClientProxy.IsConnectedToCommunicator)
            {
                return;
            }

            lock (queuedCommandsToSubscribe)
            {
                queuedCommandsToSubscribe.ForEach(s =>
                {
                    logger.Value.Debug("Subscribe for message: {0}", s);
                    communicatorClientProxy.SubscribeForMessage(s);
                    subscribedCommands.Add(s);
                });
                // Emptying the queue stops a later connect event from subscribing the same
                // commands again.
                queuedCommandsToSubscribe.Clear();
            }
        }

        private void ExecuteResponseMessageCallback(Message message)
        {
            logger.Value.Debug("Execute response message: {0}", message.Command);

            try
            {
                ExecuteMessage(message, responseMessageCallback);
            }
            catch (Exception e)
            {
                logger.Value.Warn("Response could not be passed to javascript: {0}", e);
            }
        }

        private void ExecuteSubscribedMessageCallback(Message message)
        {
            // Messages whose command was never subscribed through RegisterCommand are dropped.
            if (!subscribedCommands.Contains(message.Command))
            {
                return;
            }

            logger.Value.Debug("Execute subscribed message: {0}", message.Command);

            try
            {
                ExecuteMessage(message, subscribedMessageCallback);
            }
            catch (Exception e)
            {
                logger.Value.Warn("Subscribed message could not be passed to javascript: {0}", e);
            }
        }

        private void ExecuteMessage(Message message, object callback)
        {
            // With no callback registered, the message is dropped without error.
            if (callback == null)
            {
                return;
            }

            var messageToSend = MessageSerializer.SerializeMessage(message);

            // For example, a script function registered as the callback receives the serialized
            // message string as its one argument.
            callback.GetType().InvokeMember(DefaultMethodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod, null, callback, new object[] { messageToSend });
        }
    }
}
