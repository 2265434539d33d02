using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.OE.Communicator;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Xunit;
using FileTokenStorage = Dalrotia.OE.WinCore.FileTokenStorage;

namespace Dalrotia.OE.Tests
{
    public class CommunicatorTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "oe-comm-" + Guid.NewGuid().ToString("N"));

        public CommunicatorTests()
        {
            Directory.CreateDirectory(dir);
            OeSharedSettingsAccessor.Instance = new OeSharedSettingsAccessor { Path = dir };
        }

        public void Dispose() => Directory.Delete(dir, true);

        // Login with the stored token against a backend stand-in that answers on the wire format; a rejected
        // token is deleted.
        [Fact]
        public void LoginWithTokenStoresTheSessionAndARejectedTokenIsDeleted()
        {
            var backend = new BackendStandIn();
            var authenticator = new Authenticator(backend, new ManifestCheckUpdateMessagePayloadFactory(new ManifestStorage(new DataStorage(Path.Combine(dir, "m.xml")))));
            var storage = Path.Combine(dir, "settings.xml");
            authenticator.BackendTokenStorage = new FileTokenStorage(storage, "token");
            authenticator.BackendTokenStorage.SaveToken("old-token");
            string firstName = null;
            authenticator.OnAuthenticationSucceeded = (sid, profile) => firstName = profile.FirstName;
            var session = new Session("S-1-5-21-7", 1, true);

            backend.Answer = "{\"r\":\"AUTH.LOGIN.SID_TOK.SUCCESS\",\"p\":{\"s\":\"session-1\",\"t\":\"new-token\",\"f\":\"Ann\",\"pu\":\"wss://127.0.0.1/pc\"}}";
            Assert.Equal(AuthenticationResult.Success, authenticator.LoginWithToken(session));
            Assert.Contains("old-token", backend.LastRequest);
            Assert.Equal("session-1", authenticator.SessionId);
            Assert.Equal("wss://127.0.0.1/pc", authenticator.PermanentConnectionUrl);
            Assert.Equal("Ann", firstName);
            Assert.Equal("new-token", new FileTokenStorage(storage, "token").LoadToken());

            backend.Answer = "{\"r\":\"AUTH.LOGIN.SID_TOK.INVALID_TOK\"}";
            Assert.Equal(AuthenticationResult.IncorrectToken, authenticator.LoginWithToken(session));
            Assert.Null(new FileTokenStorage(storage, "token").LoadToken());
            Assert.Equal(AuthenticationResult.UserNotLoggedIn, authenticator.LoginWithToken(session));
        }

        // The device registration document is posted with the bearer token to the backend (a local HTTP server).
        [Fact]
        public void DeviceRegistrationIsPostedToTheBackend()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            using (var http = new HttpListener())
            {
                http.Prefixes.Add("http://127.0.0.1:" + port + "/");
                http.Start();
                string body = null, authorization = null, path = null;
                var served = new Thread(() =>
                {
                    var context = http.GetContext();
                    path = context.Request.Url.AbsolutePath;
                    authorization = context.Request.Headers["Authorization"];
                    body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    context.Response.StatusCode = 201;
                    context.Response.Close();
                });
                served.Start();

                var done = new ManualResetEventSlim();
                var status = HttpStatusCode.InternalServerError;
                new HttpsMessageTarget("http://127.0.0.1:" + port + "/").PostDataAsync("tok", "v2/devices",
                    new SingleResourceDocument<string> { Data = new Resource<string> { Type = "devices", Attributes = "device-1" } },
                    s => { status = s; done.Set(); });

                Assert.True(done.Wait(TimeSpan.FromSeconds(20)));
                Assert.Equal(HttpStatusCode.Created, status);
                Assert.Equal("/v2/devices", path);
                Assert.Equal("Bearer tok", authorization);
                Assert.Contains("device-1", body);
            }
        }

        // The permanent connection's ws:// address is turned into wss://.
        [Fact]
        public void UriProtocolChangerMakesTheConnectionSecure()
        {
            Assert.Equal(new Uri("wss://127.0.0.1/pc"), UriProtocolChanger.WsToWss(new Uri("ws://127.0.0.1/pc")));
        }

        // The backend's SERVER.AUTH_NEEDED on the secure web socket reaches the ACP side (AcpMessageTarget, whose backend
        // repository and OAuth flow drop the queries in flight) as a repeat query; other messages do not.
        [Fact]
        public void ServerAuthNeededOnTheBackendSocketIsARepeatQuery()
        {
            var socket = new Socket();
            var connection = new SecureConnection(socket, new System.Lazy<IRpcMessageTarget>(() => null));
            var repeats = 0;
            new AcpMessageTarget(connection).ServerRepeatQueryReceived += (s, e) => repeats++;
            Assert.True(connection.SendMessage("{}").Success);

            socket.Receive("{\"c\":\"SERVER.AUTH_NEEDED\",\"i\":\"1\"}");
            socket.Receive("{\"c\":\"FRIENDS.EV_LIST\",\"i\":\"2\"}");
            Assert.Equal(1, repeats);
        }

        // A message queued while the token is not valid waits for authentication. If the token has lapsed again
        // when authentication reports success, the queue asks for one new authentication instead of spinning on it,
        // and the message goes out once a valid token is there.
        [Fact]
        public void QueuedMessageWaitsForAValidTokenWithoutSpinning()
        {
            var host = new CommunicatorHost();
            var communicator = new Communicator.Communicator(host, host, host, host, host, host);
            communicator.SendMessage(new MessageInformation { Command = "FRIENDS.EV_LIST", Id = "1" });
            Assert.Equal(1, host.Authentications);

            host.RaiseAuthenticated();
            Assert.True(SpinWait.SpinUntil(() => host.Authentications >= 2, 5000));
            Thread.Sleep(300);
            Assert.Equal(2, host.Authentications);

            host.Valid = true;
            host.RaiseAuthenticated();
            Assert.True(SpinWait.SpinUntil(() => host.Sent == 1, 5000));
        }

        // A message for one user whose handler has gone away is queued again for that user: a handler of another
        // user that registers next does not take it, the user's next handler gets it.
        [Fact]
        public void MessageRequeuedAfterAFailedDeliveryKeepsItsUser()
        {
            var broker = new MessageBroker(new MessageHandlerList(new MessageQueue(100)), new ResponseMessageHandlerList());
            var gone = new ManualResetEvent(false);
            var other = new ManualResetEvent(false);
            var own = new ManualResetEvent(false);
            broker.RegisterMessageHandler((m, s, a) => { gone.Set(); throw new System.ServiceModel.CommunicationException(); }, "NOTIF", "S-1-5-21-A");
            var notification = Message.CreateNotification("NOTIF.UPDATE");

            broker.DispatchMessage(notification.Id, null, notification.Command, MessageSerializer.SerializeMessage(notification), new Session("S-1-5-21-A", 1, true), "S-1-5-21-A", MessageAcl.CheckDisabled);
            broker.RegisterMessageHandler((m, s, a) => other.Set(), "NOTIF", "S-1-5-21-B");
            broker.RegisterMessageHandler((m, s, a) => own.Set(), "NOTIF", "S-1-5-21-A");

            Assert.True(gone.WaitOne(0));
            Assert.True(own.WaitOne(10000));
            Assert.False(other.WaitOne(0));
        }

        /// <summary>The communicator's token validator, session, backend target and broker in one stand-in.</summary>
        private sealed class CommunicatorHost : IAcpOauthValidator, ISessionManager, IRpcMessageTarget, IMessageBroker, IBackendConnectionEventTracker, IKeepConnectionOpenHandler
        {
            private int authentications, sent;
            public volatile bool Valid;
            public int Authentications => authentications;
            public int Sent => sent;
            public void RaiseAuthenticated() => AuthenticationChanged?.Invoke(this, new AcpOAuthEventArgs(new AcpOAuthToken()));

            public event EventHandler<AcpOAuthEventArgs> AuthenticationChanged;
            public event EventHandler<EventArgs> AnonymousToRegistered { add { } remove { } }
            public void AuthenticateAsync() => Interlocked.Increment(ref authentications);
            public void RefreshAuthenticationAsync() { }
            public bool HasValidToken() => Valid;
            public bool IsAnonymous() => false;
            public bool TryGetPermanentConnectionUri(out Uri uri) { uri = null; return false; }
            public bool TryGetLoginUri(out Uri uri) { uri = null; return false; }
            public bool IsAuthenticationPending() => !Valid;

            public event EventHandler<ActiveSessionChangedEventArgs> ActiveSessionChanged { add { } remove { } }
            public event EventHandler<SessionChangedEventArgs> LogOn { add { } remove { } }
            public event EventHandler<SessionChangedEventArgs> LogOff { add { } remove { } }
            public void OnSessionChange(int sessionId, System.ServiceProcess.SessionChangeReason reason) { }
            public Session GetActiveSession() => new Session("S-1-5-21-7", 1, true);
            public void Initialize() { }
            public System.Collections.Generic.List<uint> GetActiveSessions() => new System.Collections.Generic.List<uint> { 1 };
            public Session GetSessionByUserSid(string userSid) => GetActiveSession();
            public string GetUserSidBySessionId(int sessionId) => "S-1-5-21-7";
            public System.Collections.Generic.List<Session> GetAllSessions() => new System.Collections.Generic.List<Session> { GetActiveSession() };

            public event EventHandler<SecureConnectionMessageReceivedEventArgs> MessageReceived { add { } remove { } }
            public Message ExecuteRequest(Message msg) => null;
            public SendMessageResult SendMessage(MessageInformation msg) { Interlocked.Increment(ref sent); return new SendMessageResult(true); }

            public void RegisterMessageHandler(IMessageHandler messageHandler, string messagePrefix, string targetUserSid = null) { }
            public void RegisterMessageHandler(Action<Message, Session, MessageAcl> handler, string messagePrefix, string targetUserSid = null) { }
            public void UnregisterMessageHandler(IMessageHandler messageHandler, string messagePrefix) { }
            public void DispatchResponseAsync(Message message, Session session) { }
            public void DispatchResponseAsync(Message message, Session session, string targetUserSid) { }
            public void DispatchRequestAsync(Message message, Session session, IMessageHandler messageHandler) { }
            public void DispatchRequestAsync(Message message, Session session, IMessageHandler messageHandler, string targetUserSid) { }
            public void DispatchRequestAsync(Message message, Session session, IMessageHandler messageHandler, string targetUserSid, MessageAcl messageAcl) { }
            public void DispatchNotificationAsync(Message message, Session session) { }
            public void DispatchNotificationAsync(Message message, Session session, string targetUserSid) { }
            public void DispatchMessage(string messageId, IMessageHandler messageHandler, string command, string jsonMessage, Session session, string targetUserSid, MessageAcl messageAcl = MessageAcl.User) { }
            public void DispatchMessageAsync(string messageId, IMessageHandler messageHandler, string command, string jsonMessage, Session session, string targetUserSid, MessageAcl messageAcl = MessageAcl.User) { }

            public void TrackError(string errorMessage, string messageCommand) { }
            public void Start() { }
            public void Start(TimeSpan interval, TimeSpan timeout) { }
            public void Stop() { }
        }

        private sealed class Socket : ISocketProvider, ISocketChannel
        {
            private bool open;
            public event EventHandler<WebSocket4Net.MessageReceivedEventArgs> MessageReceived;
            public event EventHandler Closed;
            public Uri Uri => new Uri("wss://127.0.0.1/");
            public ISocketChannel GetSocket() => this;
            public bool IsOpen() => open;
            public bool Open(int timeoutMilliseconds) => open = true;
            public void Close() => open = false;
            public void Send(string message) { }
            public void Receive(string message) => MessageReceived?.Invoke(this, new WebSocket4Net.MessageReceivedEventArgs(message));
        }

        /// <summary>Answers every request with the configured wire message, as the backend's RPC channel does.</summary>
        private sealed class BackendStandIn : IMessageTarget
        {
            public string Answer { get; set; }
            public string LastRequest { get; private set; }

            public Message ExecuteRequest(Message msg, Session session)
            {
                LastRequest = MessageSerializer.SerializeMessage(msg);
                return MessageSerializer.DeSerializeMessage(Answer);
            }

            public SendMessageResult SendMessage(Message msg, Session session) => throw new NotSupportedException();
            public SendMessageResult SendMessage(string serializedMessage, Session session) => throw new NotSupportedException();
            public SendMessageResult SendAcpMessage(string serializedMessage, Session session) => throw new NotSupportedException();
        }
    }
}
