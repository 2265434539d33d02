// SystemSpeedup's connection to the ACP message broker (IAcpClient, AcpClient, ResourceHandler, AmeHelper), which the
// resource extensions here and the host (095) use and no first-commit SystemSpeedup file declares; written from their calls
// on the Dalrotia.Acp library (after the Optimizer's AcpClient, 026).
using System;
using System.Diagnostics;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using Dalrotia.Acp;
using Dalrotia.Acp.Endpoints;
using Dalrotia.Acp.Endpoints.NamedPipe;
using Dalrotia.Acp.Messages;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.Optimizer.Common.Tools;

namespace Dalrotia.SystemSpeedup.Core.Common.Library.Acp
{
    /// <summary>JSON text of a payload part (ServiceStack's ToJson, which this ServiceStack.Text version no longer has).</summary>
    internal static class JsonTextExtension
    {
        public static string ToJson<T>(this T value) => ServiceStack.Text.JsonSerializer.SerializeToString(value);
    }

    public interface IAcpClient
    {
        bool CheckConnection();
        bool Connect(string messageBrokerName, int delay = 0);
        void Disconnect();
        bool Initialized();
        bool Connected();
        ResourceHandler ResourceHandler();
        CancellationTokenSource ConnectCancellationToken();
    }

    /// <summary>Holds one broker connection; the launcher (Dalrotia.ServiceHost) must run for Connect to succeed.</summary>
    public class AcpClient : IAcpClient, IDisposable
    {
        /// <summary>
        /// A single token source serves for the client's whole lifetime. Once Disconnect cancels
        /// it, it cannot be reset, so every later Connect returns false.
        /// </summary>
        private readonly CancellationTokenSource _connectCancellationToken = new CancellationTokenSource();
        private ResourceHandler _resourceHandler;
        private volatile bool _connected, _initDone;

        /// <summary>
        /// Stricter than Connected: the flag stays true after the pipe drops, while this check also
        /// requires the handler's live pipe state.
        /// </summary>
        public bool CheckConnection() => _connected && _resourceHandler != null && _resourceHandler.Connected();

        /// <summary>
        /// Initialized becomes true when any attempt ends, including early returns and exceptions,
        /// so it means an attempt has finished, not that it succeeded.
        /// </summary>
        public bool Connect(string messageBrokerName, int delay = 0)
        {
            _connected = false;
            try
            {
                // WaitOne returns true if the token is cancelled during the wait. For example,
                // with a delay of 5000 and Disconnect called after one second, Connect returns
                // false after one second.
                if (delay > 0 && _connectCancellationToken.Token.WaitHandle.WaitOne(delay))
                    return false;
                // The handler is created before the checks, so ResourceHandler() returns a
                // non-null but unconnected handler even when Connect fails.
                _resourceHandler = new ResourceHandler();
                // No pipe connection is attempted unless a process with the host's image name is
                // running. Cancellation is checked again just before connecting.
                if (_connectCancellationToken.IsCancellationRequested || Process.GetProcessesByName("Dalrotia.ServiceHost").Length == 0)
                {
                    Log.Warning(LogModule.Communication, "Connect is not available");
                    return false;
                }
                if (_connectCancellationToken.IsCancellationRequested || !_resourceHandler.Connect(messageBrokerName))
                    return false;
                return _connected = true;
            }
            finally { _initDone = true; }
        }

        public void Disconnect()
        {
            _connected = false;
            // This also interrupts a Connect that is still waiting out its delay. Cancel(false)
            // runs every registered callback before any exception is raised.
            _connectCancellationToken.Cancel(false);
            if (_resourceHandler == null) return;
            _resourceHandler.Dispose();
        }

        public bool Initialized() => _initDone;
        public bool Connected() => _connected;
        public ResourceHandler ResourceHandler() => _resourceHandler;
        public CancellationTokenSource ConnectCancellationToken() => _connectCancellationToken;
        /// <summary>
        /// After Dispose, the token source is disposed, so a later Disconnect would throw
        /// ObjectDisposedException from Cancel. Disconnect must come first.
        /// </summary>
        public void Dispose() { _resourceHandler?.Dispose(); _connectCancellationToken.Dispose(); }
    }

    /// <summary>Owns the broker, the repositories published under its host name and the named-pipe link to the launcher.</summary>
    public sealed class ResourceHandler : IDisposable
    {
        private readonly EndpointRepository _endpointRepository = new EndpointRepository();
        /// <summary>
        /// Holds the ids returned by RegisterResource so that Dispose can unregister each one.
        /// </summary>
        private readonly System.Collections.Generic.List<string> _registered = new System.Collections.Generic.List<string>();
        private AcpMessageBroker _messageBroker;
        private DuplexNamedPipeChannel _channel;
        private NamedPipeAdapter _adapter;

        public bool Connect(string messageBrokerName)
        {
            _messageBroker = new AcpMessageBroker(messageBrokerName);
            // This runs outside the try block, so an exception from registration escapes to the
            // caller instead of turning into false.
            Register(_endpointRepository, "/endpoints");
            try
            {
                // Each Connect uses a fresh GUID as the pipe name. The channel applies the
                // security rules, signature check and client-id extraction defined below, and it
                // must hold the adapter before Start.
                _channel = new DuplexNamedPipeChannel(Guid.NewGuid().ToString(), CreatePipeSecurity(), new SignedClientAuthentication(), new PipeClientTokenExtractor());
                _adapter = new NamedPipeAdapter(_channel, new HandshakeProcessor(),
                    new RemoteMessageProcessor(_messageBroker, new RemoteResourceRegistrator(_messageBroker), _messageBroker.HostName),
                    _endpointRepository, _messageBroker.HostName);
                _channel.NamedPipeAdapter = _adapter;
                _channel.Start();
                _adapter.Connect("launcher", "Dalrotia.Launcher.AcpNamedPipe");
                return true;
            }
            catch (Exception e)
            {
                Log.Warning(LogModule.Communication, "Could not connect to Launcher using ACP: " + e.Message);
                return false;
            }
        }

        public bool Connected() => _adapter != null && _adapter.ConnectionState == NamedPipeConnectionState.Connected;

        public bool DispatchRequest(Request request, ResponseHandler handler)
        {
            if (_messageBroker == null) return false;
            _messageBroker.DispatchRequest(request, handler);
            return true;
        }

        public bool RegisterSubscription(ResourceLocation location, NotificationHandler handler) =>
            _messageBroker != null && !string.IsNullOrEmpty(_messageBroker.CreateSubscription(location, handler));

        private void Register<T>(BaseResourceRepository<T> repository, string path) where T : class
        {
            var provider = new ResourceProvider<T>(repository, new ResourceLocation { Host = _messageBroker.HostName, Path = path }, _messageBroker);
            _registered.Add(_messageBroker.RegisterResource(provider.ResourceLocation, r => provider.HandleMessage(r)));
        }

        private static PipeSecurity CreatePipeSecurity()
        {
            var ps = new PipeSecurity();
            // The current user gets full control, LocalSystem gets read and write, and any
            // authenticated user gets read only.
            ps.AddAccessRule(new PipeAccessRule(WindowsIdentity.GetCurrent().User, PipeAccessRights.FullControl, AccessControlType.Allow));
            ps.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null), PipeAccessRights.ReadWrite, AccessControlType.Allow));
            ps.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null), PipeAccessRights.Read, AccessControlType.Allow));
            return ps;
        }

        public void Dispose()
        {
            if (_messageBroker != null) _registered.ForEach(id => _messageBroker.UnregisterResource(id));
            _registered.Clear();
            _channel?.Dispose();
        }

        /// <summary>Only a process whose image carries the maker's signature may use the link.</summary>
        private class SignedClientAuthentication : INamedPipeAuthenticationService
        {
            public NamedPipeAuthenticationResult Authenticate(NamedPipeAuthenticationToken token)
            {
                try
                {
                    // Reads the signer certificate of the client process's main executable and
                    // accepts the client only when its subject contains the organisation string,
                    // compared case-insensitively. An exited process, denied access or an unsigned
                    // file throws, and the client is rejected.
                    var file = Process.GetProcessById(token.ProcessId).MainModule.FileName;
                    var subject = System.Security.Cryptography.X509Certificates.X509Certificate.CreateFromSignedFile(file).Subject;
                    return subject.IndexOf("O=Dalrotia", StringComparison.OrdinalIgnoreCase) >= 0 ? NamedPipeAuthenticationResult.Accepted : NamedPipeAuthenticationResult.Rejected;
                }
                catch (Exception) { return NamedPipeAuthenticationResult.Rejected; }
            }
        }

        private class PipeClientTokenExtractor : INamedPipeAuthTokenExtractor
        {
            [DllImport("kernel32.dll", SetLastError = true)]
            private static extern bool GetNamedPipeClientProcessId(IntPtr pipe, out uint clientProcessId);

            public NamedPipeAuthenticationToken Extract(PipeStream pipeStream)
            {
                // Asks Windows for the process id at the client end of the pipe, which the
                // authentication above then looks up.
                GetNamedPipeClientProcessId(pipeStream.SafePipeHandle.DangerousGetHandle(), out var id);
                return new NamedPipeAuthenticationToken { ProcessId = (int)id };
            }
        }
    }

    /// <summary>The application status (AME) report goes to the backend through ACP, a sign-in service: the stand-in only logs.</summary>
    public class AmeHelper
    {
        /// <summary>
        /// A null client is logged as not connected.
        /// </summary>
        public void SendApplicationStatus(IAcpClient acpClient, string serial) =>
            Log.Verbose(LogModule.Communication, "AME status not sent (stand-in), connected: " + (acpClient?.CheckConnection() ?? false));
    }
}
