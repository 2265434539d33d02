using System;
using System.IO.Pipes;
using System.Threading;

namespace Dalrotia.Acp.Endpoints.NamedPipe
{
    /// <summary>
    /// The two pipes of an ACP link: this process listens on its own pipe for what peers send it,
    /// and writes to a peer through a client connection to the peer's pipe.
    /// </summary>
    public class DuplexNamedPipeChannel : IDisposable
    {
        private readonly PipeSecurity pipeSecurity;
        private readonly INamedPipeAuthenticationService authenticationService;
        private readonly INamedPipeAuthTokenExtractor authTokenExtractor;
        private volatile bool disposed;
        private Thread acceptThread;

        public DuplexNamedPipeChannel(string pipeName, PipeSecurity pipeSecurity, INamedPipeAuthenticationService authenticationService, INamedPipeAuthTokenExtractor authTokenExtractor)
        {
            PipeName = pipeName;
            this.pipeSecurity = pipeSecurity;
            this.authenticationService = authenticationService;
            this.authTokenExtractor = authTokenExtractor;
        }

        public string PipeName { get; private set; }

        public NamedPipeAdapter NamedPipeAdapter { get; set; }

        public void Start()
        {
            acceptThread = new Thread(AcceptConnections) { IsBackground = true, Name = "ACP pipe " + PipeName };
            acceptThread.Start();
        }

        /// <summary>Opens the writing side of a link to a peer's pipe.</summary>
        public PipeStream ConnectTo(string pipeName, int timeoutMilliseconds)
        {
            var client = new NamedPipeClientStream(".", pipeName, PipeDirection.Out);
            client.Connect(timeoutMilliseconds);
            return client;
        }

        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            try
            {
                // Unblocks the pending WaitForConnection so the accept thread can see the flag.
                using (var wake = new NamedPipeClientStream(".", PipeName, PipeDirection.Out))
                {
                    wake.Connect(500);
                }
            }
            catch (Exception)
            {
            }
        }

        private NamedPipeServerStream CreateServerStream()
        {
            // The pipe ACL of the callers applies on Windows only: Mono on Linux has no pipe ACLs
            // (its pipes are Unix sockets), so there the pipe is created without one.
            if (pipeSecurity != null && Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                return new NamedPipeServerStream(PipeName, PipeDirection.In, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.None, 0, 0, pipeSecurity);
            }

            return new NamedPipeServerStream(PipeName, PipeDirection.In, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.None);
        }

        private void AcceptConnections()
        {
            while (!disposed)
            {
                NamedPipeServerStream server;
                try
                {
                    server = CreateServerStream();
                    server.WaitForConnection();
                }
                catch (Exception)
                {
                    if (disposed) return;
                    Thread.Sleep(100);
                    continue;
                }

                if (disposed)
                {
                    server.Dispose();
                    return;
                }

                if (!IsAuthorized(server))
                {
                    server.Dispose();
                    continue;
                }

                var accepted = server;
                new Thread(() => NamedPipeAdapter?.HandleIncomingConnection(accepted)) { IsBackground = true }.Start();
            }
        }

        private bool IsAuthorized(PipeStream server)
        {
            if (authenticationService == null || authTokenExtractor == null)
            {
                return true;
            }

            try
            {
                return authenticationService.Authenticate(authTokenExtractor.Extract(server)) == NamedPipeAuthenticationResult.Accepted;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
