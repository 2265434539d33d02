namespace Dalrotia.OE.WinCore
{
    using System;
    using System.IO.Pipes;
    using System.Security.AccessControl;
    using Dalrotia.Acp.Endpoints.NamedPipe;
    using Dalrotia.OE.WinCore.Interface;
    using INamedPipeAuthenticationService = Dalrotia.Acp.Endpoints.NamedPipe.INamedPipeAuthenticationService;

    public class RequestResponseNamedPipeListenerFactory : INamedPipeListenerFactory
    {
        /// <summary>
        /// Upper bound on server instances sharing this pipe name; every listener created here uses
        /// the same limit.
        /// </summary>
        private const int MaxThreads = 254;
        private readonly string pipeName;
        /// <summary>
        /// Takes the request text and its caller's ACL and returns the reply text.
        /// </summary>
        private readonly Func<string, MessageAcl, string> requestHandler;
        private readonly INamedPipeAuthenticationService authenticationService;
        private readonly INamedPipeAuthTokenExtractor namedPipeAuthTokenExtractor;
        private readonly PipeSecurity pipeSecurity;
        private readonly bool adminOnly;

        public RequestResponseNamedPipeListenerFactory(string pipeName, INamedPipeAuthenticationService authenticationService, INamedPipeAuthTokenExtractor namedPipeAuthTokenExtractor, Func<string, MessageAcl, string> requestHandler, bool adminOnly = false, bool allowGuestsAccount = false)
        {
            this.pipeName = pipeName;
            this.authenticationService = authenticationService;
            this.namedPipeAuthTokenExtractor = namedPipeAuthTokenExtractor;
            this.requestHandler = requestHandler;
            this.adminOnly = adminOnly;
            // The ACL is built once and shared by every pipe instance this factory creates.
            pipeSecurity = PipeSecurityFactory.CreatePipeSecurity(allowGuestsAccount, adminOnly);
        }

        public INamedPipeListener CreateListener(bool closeNamedpipe)
        {
            // Message mode keeps each request whole; asynchronous I/O lets listeners wait without
            // holding a thread. Zero buffer sizes leave sizing to the system.
            // Mono on Linux has neither message mode nor pipe ACLs (its pipes are Unix sockets): there the pipe is a byte
            // stream without one; the listener frames each request itself.
            var namedPipeServerStream = Environment.OSVersion.Platform == PlatformID.Win32NT
                ? new NamedPipeServerStream(pipeName, PipeDirection.InOut, MaxThreads, PipeTransmissionMode.Message,PipeOptions.Asynchronous, 0, 0, pipeSecurity)
                : new NamedPipeServerStream(pipeName, PipeDirection.InOut, MaxThreads, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);

            return new RequestResponseNamedPipeListener(namedPipeServerStream, requestHandler, authenticationService, namedPipeAuthTokenExtractor, adminOnly);
        }
    }
}
