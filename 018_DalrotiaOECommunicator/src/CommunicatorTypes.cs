// The interfaces this part's classes implement and take, the queued message they keep and the
// web socket channel (first commit lacks them); interface members are those of the implementing classes.
using System;
using System.Collections.Generic;
using System.Net.Security;
using System.Security.Authentication;
using System.ServiceProcess;
using System.Threading;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore.Interface;
using WebSocket4Net;
using IMessageHandler = Dalrotia.OE.WinCore.Interface.IMessageHandler;

namespace Dalrotia.OE.Communicator
{
    /// <summary>A message kept until a handler for its prefix registers.</summary>
    public class SerializedMessage
    {
        /// <summary>
        /// Captures every argument a handler needs, so the message can be handled later exactly as
        /// it arrived; the properties are set only here.
        /// </summary>
        public SerializedMessage(string command, string message, string userSid, Session session, MessageAcl messageAcl)
        {
            Command = command;
            Message = message;
            UserSid = userSid;
            Session = session;
            MessageAcl = messageAcl;
        }

        public string Command { get; private set; }
        public string Message { get; private set; }
        public string UserSid { get; private set; }
        public Session Session { get; private set; }
        public MessageAcl MessageAcl { get; private set; }
    }

    public interface IMessageQueue
    {
        void QueueMessage(SerializedMessage serializedMessage);
        List<SerializedMessage> DequeueMessages(string messagePrefix, string userSid);
    }

    public interface IMessageHandlerList
    {
        int Count { get; }
        void Add(IMessageHandler handler, string messagePrefix, string userSid);
        void Remove(IMessageHandler handler, string messagePrefix);
        void Handle(string command, string message, Session session, string userSid, MessageAcl messageAcl, HandleMessageOption handleMessageOption);
    }

    public interface IResponseMessageHandlerList
    {
        string Add(string originalMessageId, IMessageHandler messageHandler);
        void Remove(string messageId);
        List<MessageMap> GetHandlers(string messageId);
    }

    public interface ISecureConnectionUriProvider
    {
        Uri GetUri();
    }

    public interface ISocketProvider
    {
        ISocketChannel GetSocket();
    }

    public interface IPermanentConnectionFactory
    {
        ISocketChannel Create(Uri uri);
    }

    public interface IBackendConnectionEventTracker
    {
        void TrackError(string errorMessage, string messageCommand);
    }

    public interface IConnectionStateNotifier : IMessageHandler
    {
    }

    public interface ICommunicatorMessageReceiver : IMessageHandler
    {
    }

    public interface IConnectionMonitor : IServiceModule, IDisposable
    {
        int MaxWaitBeforeReconnectMs { get; }
        bool Enabled { get; }
        int PollingInterval { get; }
    }

    public interface IConnectionManager : IServiceModule, IDisposable
    {
    }

    /// <summary>A web socket connection to the backend.</summary>
    public interface ISocketChannel
    {
        event EventHandler<MessageReceivedEventArgs> MessageReceived;
        event EventHandler Closed;
        Uri Uri { get; }
        bool IsOpen();
        /// <summary>
        /// Takes a timeout in milliseconds and reports whether the connection is open when it
        /// returns.
        /// </summary>
        bool Open(int timeoutMilliseconds);
        void Close();
        void Send(string message);
    }

    /// <summary>An <see cref="ISocketChannel"/> over WebSocket4Net.</summary>
    public class WebsocketChannel : ISocketChannel
    {
        /// <summary>
        /// Replaced by a new WebSocket on every Open; null until the first Open, which IsOpen and
        /// Send both allow for.
        /// </summary>
        private WebSocket socket;

        public WebsocketChannel(Uri uri)
        {
            Uri = uri;
        }

        public event EventHandler<MessageReceivedEventArgs> MessageReceived;

        public event EventHandler Closed;

        public Uri Uri { get; private set; }

        /// <summary>
        /// Read when Open builds the socket, so a change takes effect at the next Open.
        /// </summary>
        public SslProtocols SslProtocol { get; set; } = SslProtocols.Tls12;

        public RemoteCertificateValidationCallback RemoteCertificateValidationCallback { get; set; }

        public bool IsOpen() => socket != null && socket.State == WebSocketState.Open;

        /// <summary>Connects and waits up to the timeout for the connection to open.</summary>
        public bool Open(int timeoutMilliseconds)
        {
            // An open previous socket is closed first; it keeps the forwarding handlers attached
            // below, so its closing is still reported through this channel's Closed.
            Close();
            var opened = new ManualResetEventSlim();
            socket = new WebSocket(Uri.AbsoluteUri, sslProtocols: SslProtocol);
            if (RemoteCertificateValidationCallback != null)
                socket.Security.AllowUnstrustedCertificate = false;
            socket.Opened += (sender, args) => opened.Set();
            // Error also releases the wait, so a failed connect returns without using up the
            // timeout; the result is taken from the socket state, not from which event fired.
            socket.Error += (sender, args) => opened.Set();
            // Arguments are passed on as received, with this channel as sender.
            socket.MessageReceived += (sender, args) => MessageReceived?.Invoke(this, args);
            socket.Closed += (sender, args) => Closed?.Invoke(this, args);
            socket.Open();
            // Wait's own result is ignored: with a 30000 ms timeout and an error after 200 ms,
            // Open returns false after about 200 ms; with neither event, it returns IsOpen() after
            // the full timeout.
            opened.Wait(timeoutMilliseconds);
            return IsOpen();
        }

        /// <summary>
        /// Before the first Open the socket is null and the text is dropped without an error.
        /// </summary>
        public void Send(string message) => socket?.Send(message);

        public void Close()
        {
            // Only a socket in the Open state is closed; one still connecting or already closed is
            // left alone.
            if (IsOpen())
                socket.Close();
        }
    }
}

namespace Dalrotia.OE.Communicator
{
    using System.Collections.ObjectModel;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Description;
    using System.ServiceModel.Dispatcher;
    using Dalrotia.OE.WinCore;

    /// <summary>Puts <see cref="WcfErrorBehavior"/> on every endpoint of the service it marks.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class WcfErrorBehaviorAttribute : Attribute, IServiceBehavior
    {
        /// <summary>
        /// Validation and binding parameters are left as they are; only dispatch is changed.
        /// </summary>
        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase,
            Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        /// <summary>
        /// Only ChannelDispatcher instances get the handler; other dispatcher types fail the as
        /// cast and are skipped.
        /// </summary>
        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcherBase dispatcher in serviceHostBase.ChannelDispatchers)
                (dispatcher as ChannelDispatcher)?.ErrorHandlers.Add(new WcfErrorBehavior());
        }
    }

    /// <summary>Logs what a service operation threw; the fault sent to the client is WCF's own.</summary>
    public sealed class WcfErrorBehavior : IErrorHandler
    {
        public bool HandleError(Exception error)
        {
            LoggerFacade.GetLogger("WcfErrorBehavior").Error(error, "Unhandled exception in a service operation.");
            // Returning false leaves WCF's default handling of the error in place after it is
            // logged.
            return false;
        }

        /// <summary>
        /// The fault is left untouched, so the client receives whatever fault WCF built.
        /// </summary>
        public void ProvideFault(Exception error, MessageVersion version, ref System.ServiceModel.Channels.Message fault)
        {
        }
    }
}

namespace Dalrotia.OE.Communicator
{
    using System.Text.RegularExpressions;

    /// <summary>Makes ACP messages fit for the log.</summary>
    public static class AcpMessageFormatter
    {
        /// <summary>
        /// Group 1 is a quoted key containing token or Token anywhere, or Authorization, up to the
        /// value's opening quote; group 2 is the closing quote, so only the characters between them
        /// change: {"accessToken":"abc"} becomes {"accessToken":"***"}.
        /// </summary>
        private static readonly Regex TokenValue = new Regex("(\"[^\"]*(?:[Tt]oken|Authorization)[^\"]*\"\\s*:\\s*\")[^\"]*(\")");

        /// <summary>The message with the values of its token and Authorization fields replaced by "***".</summary>
        public static string RemoveTokenInformation(string serializedMessage)
        {
            // A null message is returned as null instead of being passed to Regex.Replace.
            return serializedMessage == null ? null : TokenValue.Replace(serializedMessage, "$1***$2");
        }
    }
}
