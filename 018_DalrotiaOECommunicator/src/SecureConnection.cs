// The backend's secure web socket (first commit lacks the class). Its users name what it does:
// ISecureConnection (RpcMessageTarget, AcpMessageTarget, ConnectionStateNotifier), IMonitoredConnection (ConnectionMonitor)
// and the "SecureConnection" message target (Authenticator). The socket is the one SocketProvider gives (BackendURISecure).
using System;
using System.ComponentModel.Composition;
using Dalrotia.Acp.Messages;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using WebSocket4Net;
using Message = Dalrotia.OE.WinCore.Interface.Message;

namespace Dalrotia.OE.Communicator
{
    /// <summary>
    /// One class is exported under three contracts: the connection used to send and receive, the
    /// one the monitor watches, and the message target named SecureConnection.
    /// </summary>
    [Export(typeof(Interface.ISecureConnection))]
    [Export(typeof(IMonitoredConnection))]
    [Export("SecureConnection", typeof(IMessageTarget))]
    public class SecureConnection : Interface.ISecureConnection, IMonitoredConnection, IMessageTarget
    {
        /// <summary>
        /// Passed to the channel's Open, so a connect attempt blocks up to 30 seconds with
        /// socketLock held.
        /// </summary>
        private const int OpenTimeoutMilliseconds = 30000;
        private readonly object socketLock = new object();
        private readonly ISocketProvider socketProvider;
        /// <summary>
        /// Resolved only on the first ExecuteRequest, not when the connection is constructed.
        /// </summary>
        private readonly System.Lazy<IRpcMessageTarget> rpcMessageTarget;
        /// <summary>
        /// Obtained from the provider once and kept across closes and reopens, with this class's
        /// handlers attached only that first time.
        /// </summary>
        private ISocketChannel socket;

        [ImportingConstructor]
        public SecureConnection(ISocketProvider socketProvider, System.Lazy<IRpcMessageTarget> rpcMessageTarget)
        {
            this.socketProvider = socketProvider;
            this.rpcMessageTarget = rpcMessageTarget;
        }

        public event EventHandler<MessageReceivedEventArgs> RpcMessageReceived;
        public event EventHandler<MessageReceivedEventArgs<Acp.Messages.Message>> AcpMessageReceived;
        public event EventHandler<EventArgs> ServerRepeatQueryReceived;
        public event EventHandler Closed;
        public event EventHandler Opened;
        public event EventHandler<StatusChangedEventArgs<bool>> ConnectionMonitoringChanged;
        public event EventHandler<StatusChangedEventArgs<ConnectionState>> ConnectionStateChanged;

        /// <summary>
        /// Read without socketLock, so the answer can change right after it is given.
        /// </summary>
        public bool IsOpen() => socket != null && socket.IsOpen();

        public bool IsClosed() => !IsOpen();

        public void Close()
        {
            lock (socketLock)
            {
                socket?.Close();
            }
        }

        public void CloseConnections()
        {
            // Listeners hear that monitoring stopped before the socket closes and raises its
            // Closed.
            ConnectionMonitoringChanged?.Invoke(this, new StatusChangedEventArgs<bool>(false));
            Close();
        }

        /// <summary>Opens a new socket; Success when it is open.</summary>
        public AuthenticationResult ReopenConnection()
        {
            // Close then Open reuses the channel already obtained; the provider is asked again
            // only while no channel is kept. Anything short of an open socket maps to
            // CommunicationError.
            Close();
            return Open() ? AuthenticationResult.Success : AuthenticationResult.CommunicationError;
        }

        /// <summary>Sends the text, opening the socket first when it is closed.</summary>
        public SendMessageResult SendMessage(string serializedMessage)
        {
            // Opens on demand; when opening fails nothing is sent and the result carries a fixed
            // error text.
            if (!IsOpen() && !Open())
                return new SendMessageResult(false, "Secure connection is not open.");
            try
            {
                socket.Send(serializedMessage);
                return new SendMessageResult(true);
            }
            catch (Exception exception)
            {
                // A throwing Send becomes a failed result with the exception's message instead of
                // reaching the caller.
                return new SendMessageResult(false, exception.Message);
            }
        }

        /// <summary>
        /// Delegates to the lazily resolved RPC target; the session argument is not used.
        /// </summary>
        public Message ExecuteRequest(Message msg, Session session) => rpcMessageTarget.Value.ExecuteRequest(msg);

        /// <summary>
        /// These overloads ignore the session, and ACP text goes out through the same path as any
        /// other text.
        /// </summary>
        public SendMessageResult SendMessage(Message msg, Session session) => SendMessage(MessageSerializer.SerializeMessage(msg));

        public SendMessageResult SendMessage(string serializedMessage, Session session) => SendMessage(serializedMessage);

        public SendMessageResult SendAcpMessage(string serializedMessage, Session session) => SendMessage(serializedMessage);

        private bool Open()
        {
            lock (socketLock)
            {
                if (IsOpen())
                    return true;
                // A null from the provider returns false with no state event raised and leaves the
                // field null, so the next Open asks again.
                if (socket == null)
                {
                    socket = socketProvider.GetSocket();
                    if (socket == null)
                        return false;
                    socket.MessageReceived += OnMessageReceived;
                    socket.Closed += OnClosed;
                }

                // Connecting, and Disconnected after a failed open, are raised while socketLock is
                // held, so their handlers run under the lock.
                ConnectionStateChanged?.Invoke(this, new StatusChangedEventArgs<ConnectionState>(ConnectionState.Connecting));
                if (!socket.Open(OpenTimeoutMilliseconds))
                {
                    ConnectionStateChanged?.Invoke(this, new StatusChangedEventArgs<ConnectionState>(ConnectionState.Disconnected));
                    return false;
                }
            }

            // Success events are raised after the lock is released, in the order Connected,
            // monitoring on, Opened.
            ConnectionStateChanged?.Invoke(this, new StatusChangedEventArgs<ConnectionState>(ConnectionState.Connected));
            ConnectionMonitoringChanged?.Invoke(this, new StatusChangedEventArgs<bool>(true));
            Opened?.Invoke(this, EventArgs.Empty);
            return true;
        }

        /// <summary>ACP messages (a JSON envelope with an ACP type) go to AcpMessageReceived, all others to RpcMessageReceived.</summary>
        private void OnMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            // A non-null result from the ACP deserializer is the only test; every message it
            // returns null for is treated as RPC.
            var acpMessage = AcpMessageSerializer.Instance.DeserializeFromJson(e.Message);
            if (acpMessage != null)
                AcpMessageReceived?.Invoke(this, new MessageReceivedEventArgs<Acp.Messages.Message>(acpMessage));
            else
            {
                // The backend's SERVER.AUTH_NEEDED voids the queries in flight: they are asked again after the new login that the
                // communicator starts on this message, so the repeat is announced first.
                if (MessageSerializer.DeSerializeCommand(MessageSerializer.PatchIncomingMessage(e.Message)) == CommunicatorMessages.ServerAuthNeeded)
                    ServerRepeatQueryReceived?.Invoke(this, EventArgs.Empty);
                // A SERVER.AUTH_NEEDED message still reaches RpcMessageReceived, after
                // ServerRepeatQueryReceived.
                RpcMessageReceived?.Invoke(this, e);
            }
        }

        private void OnClosed(object sender, EventArgs e)
        {
            // The kept channel is not dropped, so the next Open reopens it; Disconnected is raised
            // before Closed.
            ConnectionStateChanged?.Invoke(this, new StatusChangedEventArgs<ConnectionState>(ConnectionState.Disconnected));
            Closed?.Invoke(this, EventArgs.Empty);
        }
    }
}
