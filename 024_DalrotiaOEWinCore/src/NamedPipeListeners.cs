// The pipe listener base, its request/response and ACP factories and the pipe ACLs
// that this assembly's listeners and the communicator (018) use (first commit lacks them).
using System;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using Dalrotia.Acp;
using Dalrotia.Acp.Endpoints;
using Dalrotia.Acp.Endpoints.NamedPipe;
using Dalrotia.OE.WinCore.Interface;
using INamedPipeAuthenticationService = Dalrotia.Acp.Endpoints.NamedPipe.INamedPipeAuthenticationService;
using NamedPipeAuthenticationResult = Dalrotia.Acp.Endpoints.NamedPipe.NamedPipeAuthenticationResult;

namespace Dalrotia.OE.WinCore
{
    /// <summary>
    /// Serves one client on one server end of a pipe, on its own thread: waits for the client, has it checked
    /// by the authentication service (when one is given), then lets the derived class talk to it.
    /// </summary>
    public abstract class NamedPipeListener : INamedPipeListener
    {
        protected const int MaxBufferSize = StringStreamExtensions.MaxBufferSize;
        private readonly INamedPipeAuthenticationService authenticationService;
        private readonly INamedPipeAuthTokenExtractor authTokenExtractor;
        private volatile bool closing;

        protected NamedPipeListener(NamedPipeServerStream pipeServerStream, INamedPipeAuthenticationService authenticationService, INamedPipeAuthTokenExtractor authTokenExtractor)
        {
            PipeServerStream = pipeServerStream;
            this.authenticationService = authenticationService;
            this.authTokenExtractor = authTokenExtractor;
            IsAvailable = true;
        }

        public event EventHandler PipeConnected;

        public event EventHandler ThreadFinished;

        /// <summary>True until a client connects.</summary>
        public bool IsAvailable { get; private set; }

        protected NamedPipeServerStream PipeServerStream { get; private set; }

        protected bool Closing => closing;

        protected Lazy<ILogger> Logger { get; } = new Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        public void Start()
        {
            new Thread(Run) { IsBackground = true, Name = "Pipe listener" }.Start();
        }

        public virtual void Close()
        {
            closing = true;
            PipeServerStream.Dispose();
        }

        protected abstract void ProcessMessages();

        private void Run()
        {
            try
            {
                PipeServerStream.WaitForConnection();
                IsAvailable = false;
                PipeConnected.SafeInvoke(this, EventArgs.Empty);
                if (IsAuthorized())
                {
                    ProcessMessages();
                }
                else
                {
                    Logger.Value.Warn("Pipe client refused.");
                }
            }
            catch (Exception e)
            {
                if (!closing) Logger.Value.Debug("Pipe listener ended: " + e.Message);
            }
            finally
            {
                Close();
                ThreadFinished.SafeInvoke(this, EventArgs.Empty);
            }
        }

        private bool IsAuthorized()
        {
            if (authenticationService == null || authTokenExtractor == null)
            {
                return true;
            }

            return authenticationService.Authenticate(authTokenExtractor.Extract(PipeServerStream)) == NamedPipeAuthenticationResult.Accepted;
        }
    }

    /// <summary>Answers each request text read from the pipe with the handler's reply text.</summary>
    public class RequestResponseNamedPipeListener : NamedPipeListener
    {
        private readonly Func<string, MessageAcl, string> requestHandler;
        private readonly bool adminOnly;

        public RequestResponseNamedPipeListener(NamedPipeServerStream pipeServerStream, Func<string, MessageAcl, string> requestHandler, INamedPipeAuthenticationService authenticationService, INamedPipeAuthTokenExtractor authTokenExtractor, bool adminOnly)
            : base(pipeServerStream, authenticationService, authTokenExtractor)
        {
            this.requestHandler = requestHandler;
            this.adminOnly = adminOnly;
        }

        protected override void ProcessMessages()
        {
            while (!Closing)
            {
                var request = PipeServerStream.ReadText(MaxBufferSize);
                if (string.IsNullOrEmpty(request)) return;
                PipeServerStream.WriteText(requestHandler(request, adminOnly ? MessageAcl.Admin : MessageAcl.User) ?? string.Empty, MaxBufferSize);
            }
        }
    }

    /// <summary>Creates the listeners of the ACP pipe ("Dalrotia.Launcher.AcpNamedPipe"): each joins one peer to the broker.</summary>
    public class NamedPipeListenerFactory : INamedPipeListenerFactory
    {
        private const int MaxThreads = 254;
        private readonly string pipeName;
        private readonly INamedPipeAuthenticationService authenticationService;
        private readonly INamedPipeAuthTokenExtractor authTokenExtractor;
        private readonly IAcpMessageBroker messageBroker;
        private readonly PipeSecurity pipeSecurity;
        private readonly IEndpointRepository endpointRepository;

        /// <summary>Each connected listener is one of the endpoint repository's endpoints (launcher "/endpoints") until it ends.</summary>
        public NamedPipeListenerFactory(string pipeName, INamedPipeAuthenticationService authenticationService, INamedPipeAuthTokenExtractor authTokenExtractor, IAcpMessageBroker messageBroker, IEndpointRepository endpointRepository, bool adminOnly, bool allowGuestsAccount)
        {
            this.pipeName = pipeName;
            this.authenticationService = authenticationService;
            this.authTokenExtractor = authTokenExtractor;
            this.messageBroker = messageBroker;
            this.endpointRepository = endpointRepository;
            pipeSecurity = PipeSecurityFactory.CreatePipeSecurity(allowGuestsAccount, adminOnly);
        }

        public INamedPipeListener CreateListener(bool closeNamedpipe)
        {
            // Mono on Linux has no pipe ACLs (its pipes are Unix sockets): there the pipe is made without one.
            var stream = Environment.OSVersion.Platform == PlatformID.Win32NT
                ? new NamedPipeServerStream(pipeName, PipeDirection.InOut, MaxThreads, PipeTransmissionMode.Byte, PipeOptions.Asynchronous, 0, 0, pipeSecurity)
                : new NamedPipeServerStream(pipeName, PipeDirection.InOut, MaxThreads, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            var listener = new AcpNamedPipeListener(stream, authenticationService, authTokenExtractor, messageBroker);
            if (endpointRepository != null)
            {
                listener.PipeConnected += (sender, args) => endpointRepository.Add(listener);
                listener.ThreadFinished += (sender, args) => endpointRepository.Remove(listener);
            }

            return listener;
        }
    }

    /// <summary>Pipe ACLs: LocalSystem and Administrators always; signed-in users unless admin only; guests on request.</summary>
    public static class PipeSecurityFactory
    {
        public static PipeSecurity CreatePipeSecurity(bool allowGuestsAccount, bool adminOnly)
        {
            var pipeSecurity = new PipeSecurity();
            Allow(pipeSecurity, WellKnownSidType.LocalSystemSid, PipeAccessRights.FullControl);
            Allow(pipeSecurity, WellKnownSidType.BuiltinAdministratorsSid, PipeAccessRights.FullControl);
            if (!adminOnly)
            {
                Allow(pipeSecurity, WellKnownSidType.AuthenticatedUserSid, PipeAccessRights.ReadWrite);
                if (allowGuestsAccount) Allow(pipeSecurity, WellKnownSidType.BuiltinGuestsSid, PipeAccessRights.ReadWrite);
            }

            return pipeSecurity;
        }

        private static void Allow(PipeSecurity pipeSecurity, WellKnownSidType sid, PipeAccessRights rights)
        {
            pipeSecurity.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(sid, null), rights, AccessControlType.Allow));
        }
    }
}
