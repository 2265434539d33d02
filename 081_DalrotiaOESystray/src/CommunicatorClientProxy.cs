// The tray's WCF client of the service host's communicator (ICommunicatorService on
// net.pipe://localhost/Dalrotia.ServiceHost/<channel>), its connector and the admin-pipe messenger; the first commit
// calls them but lacks them. WCF named pipes are a Windows host API: where the binding can't open, Connect returns false.
using System;
using System.IO.Pipes;
using System.ServiceModel;
using Dalrotia.Acp.Extensions;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using MessageAcl = Dalrotia.OE.WinCore.Interface.MessageAcl;


namespace Dalrotia.OE.Systray
{
    /// <summary>
    /// Holds a single WCF duplex channel to the host: incoming messages arrive through the
    /// callbacks object and outgoing ones leave through Send. While channel is null every outgoing
    /// call is dropped, although local handler registration in callbacks still happens.
    /// </summary>
    public class CommunicatorClientProxy : ICommunicatorClientProxy, IMessageBroker
    {
        /// <summary>
        /// One object serves both as the WCF callback instance and as the local registry of message
        /// and response handlers.
        /// </summary>
        private readonly ICommunicatorCallbacks callbacks;
        private readonly WinCore.Lazy<ILogger> logger = new WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);
        private DuplexChannelFactory<ICommunicatorService> factory;
        private ICommunicatorService channel;
        /// <summary>
        /// A new provider is created on each successful Connect; until then it is null, which makes
        /// CanUserAuthenticate false.
        /// </summary>
        private BackendConnectionStateProvider connectionState;
        /// <summary>
        /// At most one poll timer exists at a time, because starting a new poll disposes the
        /// previous one.
        /// </summary>
        private System.Threading.Timer registrationPoll;

        public CommunicatorClientProxy(ICommunicatorCallbacks callbacks)
        {
            this.callbacks = callbacks;
            // Every message the callbacks receive is raised again as this proxy's MessageReceived,
            // with the proxy as sender.
            this.callbacks.MessageReceivedEventHandler += (sender, args) => MessageReceived.SafeInvoke(this, args);
        }

        public event EventHandler<MessageReceivedEventArgs<Message>> MessageReceived;

        public event EventHandler<EventArgs> Connected;

        public event EventHandler<EventArgs> Disconnected;

        public event EventHandler<EventArgs> ConnectedToCommunicator;

        /// <summary>
        /// A missing channel reads as Closed, so IsConnected is false before Connect, after
        /// Disconnect and after a failed Connect.
        /// </summary>
        public CommunicationState ChannelCommunicationState =>
            (channel as ICommunicationObject)?.State ?? CommunicationState.Closed;

        public bool IsConnected => ChannelCommunicationState == CommunicationState.Opened;

        /// <summary>
        /// There is no separate state: being connected to the communicator means the channel is
        /// Opened.
        /// </summary>
        public bool IsConnectedToCommunicator => IsConnected;

        public void DispatchMessage(Message message, IMessageHandler responseMessageHandler)
        {
            // Goes through Send like every other dispatch, so without a channel the message is
            // logged and dropped.
            Send(message, responseMessageHandler, null, false);
        }

        /// <summary>As the host's communicator last reported it (asked on connecting, then told on every change).</summary>
        public bool CanUserAuthenticate() => connectionState?.CanUserAuthenticate ?? false;

        /// <summary>The host's communicator decides how to authenticate a message; false when the host is not connected.</summary>
        public SendMessageResult SendMessageWithAuthentication(Message message, IMessageHandler responseMessageHandler)
        {
            // Only the channel's presence is checked, so a success result means the message was
            // handed to Send, not that the host accepted it.
            if (channel == null)
                return new SendMessageResult(false, "Not connected to the service host");
            Send(message, responseMessageHandler, null, true);
            return new SendMessageResult(true);
        }

        /// <summary>
        /// Takes the same path as the authenticated send, so both return the same result in the
        /// same state.
        /// </summary>
        public SendMessageResult SendMessageWithoutAuthentication(Message message, IMessageHandler responseMessageHandler) =>
            SendMessageWithAuthentication(message, responseMessageHandler);

        /// <summary>Asks the host every poll interval whether the user can authenticate, until it can or the timeout passed.</summary>
        public void PeriodicallyCheckAnonymousUserRegistration(string token, TimeSpan pollInterval, TimeSpan pollTimeout)
        {
            // The deadline is fixed when polling starts. With a 30-second interval and a 2-minute
            // timeout, the ticks at 30, 60 and 90 seconds each send a request and the tick near
            // 120 seconds disposes the timer, unless an answer made CanUserAuthenticate true
            // sooner.
            var end = DateTime.UtcNow + pollTimeout;
            registrationPoll?.Dispose();
            // The first tick waits one full interval. Each request names connectionState as its
            // response handler, so the reply updates what CanUserAuthenticate reads. Without a
            // connection no request goes out, but the timer keeps ticking until the deadline.
            registrationPoll = new System.Threading.Timer(state =>
            {
                if (CanUserAuthenticate() || DateTime.UtcNow >= end)
                    registrationPoll?.Dispose();
                else if (connectionState != null)
                    DispatchRequestAsync(Message.CreateRequest(CommunicatorMessages.CanUserAuthenticate), null, connectionState);
            }, null, pollInterval, pollInterval);
        }

        public bool Connect()
        {
            try
            {
                // Any earlier channel is torn down first, so each attempt starts from nothing.
                Disconnect();
                // An unlimited ReceiveTimeout keeps WCF from faulting the session while the tray
                // sits idle waiting for callbacks.
                var binding = new NetNamedPipeBinding { ReceiveTimeout = TimeSpan.MaxValue };
                // The InstanceContext wraps callbacks, so calls from the host to the tray land
                // there; the address joins the service name and the channel name with a slash.
                factory = new DuplexChannelFactory<ICommunicatorService>(new InstanceContext(callbacks), binding,
                    new EndpointAddress(ProductDefines.NamedPipeWcfServiceName + "/" + ProductDefines.NamedPipeWcfChannelName));
                channel = factory.CreateChannel();
                ((ICommunicationObject)channel).Faulted += (sender, args) => Disconnected.SafeInvoke(this, EventArgs.Empty);
                ((ICommunicationObject)channel).Closed += (sender, args) => Disconnected.SafeInvoke(this, EventArgs.Empty);
                // CreateChannel does not contact the host, so IsAlive is the first real call; a
                // host that isn't listening makes it throw, and Connect returns false.
                channel.IsAlive();
                // The state provider is created only after the host has answered; Connected and
                // then ConnectedToCommunicator are raised after it.
                connectionState = new BackendConnectionStateProvider(this);
                Connected.SafeInvoke(this, EventArgs.Empty);
                ConnectedToCommunicator.SafeInvoke(this, EventArgs.Empty);
                return true;
            }
            catch (Exception ex)
            {
                // The failure is logged as a warning and channel is cleared so IsConnected reads
                // false; ServiceHostConnector treats false as a cue to retry.
                logger.Value.Warn("Connecting to the service host's communicator failed: {0}", ex.Message);
                channel = null;
                return false;
            }
        }

        public void Disconnect()
        {
            try
            {
                (channel as ICommunicationObject)?.Abort();
                // Abort does not wait on the host the way Close would, so disconnecting can't hang
                // on a dead pipe. Aborting the channel fires its Closed handler, so Disconnected
                // is also raised when Connect replaces an old channel.
                factory?.Abort();
            }
            finally
            {
                // The finally clears both fields even if an Abort throws.
                channel = null;
                factory = null;
            }
        }

        public void SubscribeForMessage(string longMessagePrefix)
        {
            // Without a channel the subscription is skipped, and nothing stores it for a later
            // connection.
            channel?.RegisterWcfMessageChannel(longMessagePrefix);
        }

        public void TryUnsubscribeMessage(string longMessagePrefix)
        {
            try
            {
                // Failures are only logged at debug level, so unsubscribing over a broken channel
                // never throws to the caller.
                channel?.UnregisterWcfMessageChannel(longMessagePrefix);
            }
            catch (Exception ex)
            {
                logger.Value.Debug("Unsubscribing {0} failed: {1}", longMessagePrefix, ex.Message);
            }
        }

        public void RegisterMessageHandler(IMessageHandler messageHandler, string messagePrefix, string targetUserSid = null)
        {
            // The handler goes into callbacks first, so it runs whenever matching messages arrive;
            // the host learns of the prefix only if a channel exists at this moment.
            callbacks.RegisterMessageHandler(messageHandler, messagePrefix, targetUserSid);
            channel?.RegisterMessageHandler(messagePrefix, targetUserSid);
        }

        public void RegisterMessageHandler(Action<Message, Session, MessageAcl> handler, string messagePrefix, string targetUserSid = null)
        {
            // Wraps the delegate so the caller receives a deserialized Message instead of the raw
            // command and JSON.
            RegisterMessageHandler(new ActionMessageHandler(handler), messagePrefix, targetUserSid);
        }

        public void UnregisterMessageHandler(IMessageHandler messageHandler, string messagePrefix)
        {
            TryUnsubscribeMessage(messagePrefix);
        }

        public void DispatchResponseAsync(Message message, Session session)
        {
            DispatchResponseAsync(message, session, null);
        }

        public void DispatchResponseAsync(Message message, Session session, string targetUserSid)
        {
            // Responses and notifications carry no response handler, so nothing is registered in
            // callbacks for them.
            Send(message, null, targetUserSid, true);
        }

        public void DispatchRequestAsync(Message message, Session session, IMessageHandler messageHandler)
        {
            DispatchRequestAsync(message, session, messageHandler, null);
        }

        public void DispatchRequestAsync(Message message, Session session, IMessageHandler messageHandler, string targetUserSid)
        {
            Send(message, messageHandler, targetUserSid, true);
        }

        public void DispatchRequestAsync(Message message, Session session, IMessageHandler messageHandler, string targetUserSid, MessageAcl messageAcl)
        {
            // The ACL does not travel to the host; this overload sends exactly as the
            // four-argument one does.
            Send(message, messageHandler, targetUserSid, true);
        }

        public void DispatchNotificationAsync(Message message, Session session)
        {
            DispatchNotificationAsync(message, session, null);
        }

        public void DispatchNotificationAsync(Message message, Session session, string targetUserSid)
        {
            Send(message, null, targetUserSid, true);
        }

        public void DispatchMessage(string messageId, IMessageHandler messageHandler, string command, string jsonMessage, Session session, string targetUserSid, MessageAcl messageAcl = MessageAcl.User)
        {
            // These raw overloads bypass Send: no serialization, no response-handler registration,
            // and a null channel skips the call without a log entry.
            channel?.DispatchMessage(messageId, command, jsonMessage, targetUserSid);
        }

        public void DispatchMessageAsync(string messageId, IMessageHandler messageHandler, string command, string jsonMessage, Session session, string targetUserSid, MessageAcl messageAcl = MessageAcl.User)
        {
            channel?.DispatchMessageAsync(messageId, command, jsonMessage, targetUserSid);
        }

        private void Send(Message message, IMessageHandler responseHandler, string targetUserSid, bool async)
        {
            // A disconnected proxy drops the message after a debug log; the caller is not told,
            // and any response handler passed in is never called.
            if (channel == null)
            {
                logger.Value.Debug("Not connected; message {0} dropped.", message.Command);
                return;
            }

            if (responseHandler != null)
            {
                // The handler is registered before sending, so a reply that comes back quickly
                // already finds it.
                callbacks.RegisterResponseHandler(message, responseHandler);
            }

            // Every send goes out through the channel's DispatchMessageAsync, with the message's
            // Id and Command passed alongside its serialized body.
            channel.DispatchMessageAsync(message.Id, message.Command, MessageSerializer.SerializeMessage(message), targetUserSid);
        }

        public void Dispose()
        {
            Disconnect();
        }

        /// <summary>
        /// Adapts the string-based IMessageHandler call to the typed delegate by deserializing the
        /// message by its command before invoking it.
        /// </summary>
        private sealed class ActionMessageHandler : IMessageHandler
        {
            private readonly Action<Message, Session, MessageAcl> handler;

            public ActionMessageHandler(Action<Message, Session, MessageAcl> handler)
            {
                this.handler = handler;
            }

            public void HandleMessage(string command, string message, Session session, MessageAcl messageAcl)
            {
                handler(MessageSerializer.DeSerializeMessage(command, message), session, messageAcl);
            }
        }
    }

    /// <summary>Connects the communicator proxy, retrying every five seconds until it succeeds.</summary>
    public class ServiceHostConnector
    {
        private readonly IOneShotTimer retryTimer;
        private readonly ICommunicatorClientProxy clientProxy;
        /// <summary>
        /// Used only in the log line; the endpoint address comes from the proxy's own constants.
        /// </summary>
        private readonly string channelName;
        private readonly WinCore.Lazy<ILogger> logger = new WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        public ServiceHostConnector(IOneShotTimer retryTimer, ICommunicatorClientProxy clientProxy, string channelName)
        {
            this.retryTimer = retryTimer;
            this.clientProxy = clientProxy;
            this.channelName = channelName;
            // Each elapse calls ConnectToServiceHost again, which restarts the one-shot timer on
            // failure, so the retries form a loop every 5 seconds until a connect succeeds.
            this.retryTimer.Elapsed += (sender, args) => ConnectToServiceHost();
        }

        public void ConnectToServiceHost()
        {
            // An already open proxy is not reconnected; Connect is tried only when IsConnected is
            // false, and success ends the loop without restarting the timer.
            if (clientProxy.IsConnected || clientProxy.Connect())
            {
                return;
            }

            logger.Value.Info("Connecting the {0} failed; retrying in 5 seconds.", channelName);
            retryTimer.Start(TimeSpan.FromSeconds(5));
        }
    }
}

namespace Dalrotia.OE.WinCore.Utility
{
    /// <summary>Sends one serialized message over the service's admin pipe and returns its reply.</summary>
    public class AdminMessenger : IAdminMessenger
    {
        /// <summary>
        /// Not applied automatically: the constructor always takes an explicit timeout, so callers
        /// pass this one themselves.
        /// </summary>
        public static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(15);

        private readonly IProcessStarter processStarter;
        private readonly TimeSpan timeout;

        public AdminMessenger(IProcessStarter processStarter, TimeSpan timeout)
        {
            this.processStarter = processStarter;
            this.timeout = timeout;
        }

        public string ExecuteRequest(string message)
        {
            using (var pipe = new NamedPipeClientStream(".", ProductDefines.NamedPipeAdminMessengerName, PipeDirection.InOut))
            {
                // Connect takes whole milliseconds as an int, so 15 seconds becomes 15000; if the
                // pipe isn't available in time, Connect throws TimeoutException to the caller.
                pipe.Connect((int)timeout.TotalMilliseconds);
                pipe.WriteMessage(message);
                // The reply is read on the same pipe before the using block disposes it, so each
                // request opens and closes its own connection.
                return pipe.ReadMessage();
            }
        }
    }
}

namespace Dalrotia.Acp.Extensions
{
    using System.IO.Pipes;
    using Dalrotia.OE.WinCore;

    /// <summary>One request or reply per pipe message, as the service's plain request/response pipes read and write them.</summary>
    public static class PipeMessageExtensions
    {
        /// <summary>
        /// Both directions route through WriteText and ReadText, so the sender and receiver share
        /// whatever framing those methods use.
        /// </summary>
        public static void WriteMessage(this PipeStream stream, string message)
        {
            stream.WriteText(message);
        }

        public static string ReadMessage(this PipeStream stream)
        {
            return stream.ReadText();
        }
    }
}
