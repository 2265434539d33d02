// The Optimizer's connection to the ACP message broker (IAcpClient and ResourceHandler), which AcpClient and
// the resource extensions use and no first-commit file declares; written from their calls on the Dalrotia.Acp library.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using Dalrotia.Acp;
using Dalrotia.Acp.Endpoints;
using Dalrotia.Acp.Endpoints.NamedPipe;
using Dalrotia.Acp.Extensions;
using Dalrotia.Acp.Messages;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.Acp.Resources;
using Dalrotia.Optimizer.Common.Tools;

namespace Dalrotia.Optimizer.Core.Common.Library.Acp
{
    /// <summary>JSON text of a payload part (ServiceStack's ToJson, which this ServiceStack.Text version no longer has).</summary>
    internal static class JsonTextExtension
    {
        /// <summary>
        /// As a generic extension on any T it serializes every value in scope with
        /// ServiceStack.Text's JsonSerializer, and being internal it is visible only inside this
        /// assembly.
        /// </summary>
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
        CultureInfo LauncherCulture();
        CancellationTokenSource ConnectCancellationToken();
    }

    /// <summary>The app's status sections published under /app-statuses.</summary>
    public class AppStatusRepository : BaseResourceRepository<AppStatus>
    {
        /// <summary>
        /// Every access to _items locks the list itself, so Update and ReadAll can run on different
        /// threads.
        /// </summary>
        private readonly List<Resource<AppStatus>> _items = new List<Resource<AppStatus>>();

        /// <summary>
        /// The filter is ignored and a copy is returned, so callers enumerate the snapshot without
        /// holding the lock while Update continues.
        /// </summary>
        public override List<Resource<AppStatus>> ReadAll(string filter) { lock (_items) return new List<Resource<AppStatus>>(_items); }

        public void Update(string section, Dictionary<string, string> value)
        {
            lock (_items)
            {
                // Update is an upsert keyed by section: the first call for a section adds a
                // resource with that Id and the ACP type name of AppStatus, later calls reuse it;
                // for example Update("scan", a) then Update("scan", b) leaves one resource whose
                // attributes hold b.
                var item = _items.Find(i => i.Id == section);
                if (item == null)
                    _items.Add(item = new Resource<AppStatus> { Id = section, Type = typeof(AppStatus).GetAcpTypeName() });
                // The attributes are replaced whole, and the dictionary is stored by reference as
                // the caller passed it.
                item.Attributes = new AppStatus { Section = section, Value = value };
            }
        }
    }

    /// <summary>The app's quick actions published under /quickactions.</summary>
    public class QuickActionRepository : BaseResourceRepository<QuickAction>
    {
        private readonly List<Resource<QuickAction>> _items = new List<Resource<QuickAction>>();

        public override List<Resource<QuickAction>> ReadAll(string filter) { lock (_items) return new List<Resource<QuickAction>>(_items); }

        /// <summary>
        /// DeleteAll empties the list whatever filter it is given.
        /// </summary>
        public override void DeleteAll(string filter) { lock (_items) _items.Clear(); }
    }

    /// <summary>
    /// Owns the broker and the repositories registered under the broker's host name, and the named-pipe link to the
    /// launcher; Dispose unregisters them and closes the link.
    /// </summary>
    public sealed class ResourceHandler : IDisposable
    {
        private readonly EndpointRepository _endpointRepository = new EndpointRepository();
        /// <summary>
        /// _registered keeps the ids RegisterResource returned, so Dispose unregisters exactly the
        /// resources this handler added.
        /// </summary>
        private readonly List<string> _registered = new List<string>();
        private AcpMessageBroker _messageBroker;
        private DuplexNamedPipeChannel _channel;
        private NamedPipeAdapter _adapter;

        public AppStatusRepository AppStatusRepository { get; } = new AppStatusRepository();

        public QuickActionRepository QuickActionRepository { get; } = new QuickActionRepository();

        public bool Connect(string messageBrokerName)
        {
            _messageBroker = new AcpMessageBroker(messageBrokerName);
            // The broker and the three repositories are set up before the pipe, so DispatchRequest
            // and RegisterSubscription work even when the block below fails and Connect returns
            // false.
            Register(_endpointRepository, "/endpoints");
            Register(QuickActionRepository, "/quickactions");
            Register(AppStatusRepository, "/app-statuses");
            try
            {
                // Each Connect names its pipe with a fresh GUID; who may open it comes from
                // CreatePipeSecurity, and each client is checked by the nested token extractor and
                // authentication classes.
                _channel = new DuplexNamedPipeChannel(Guid.NewGuid().ToString(), CreatePipeSecurity(), new SignedClientAuthentication(), new PipeClientTokenExtractor());
                _adapter = new NamedPipeAdapter(_channel, new HandshakeProcessor(),
                    new RemoteMessageProcessor(_messageBroker, new RemoteResourceRegistrator(_messageBroker), _messageBroker.HostName),
                    _endpointRepository, _messageBroker.HostName);
                // The channel must know its adapter before Start, because the adapter handles the
                // handshake and remote messages that arrive once the channel runs.
                _channel.NamedPipeAdapter = _adapter;
                _channel.Start();
                _adapter.Connect("launcher", "Dalrotia.Launcher.AcpNamedPipe");
                return true;
            }
            catch (Exception e)
            {
                // Any exception while building the channel, starting it or connecting to the
                // launcher endpoint is logged as a warning and turned into false.
                Log.Warning(LogModule.Acp, "Could not connect to Launcher using ACP: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// True only after a Connect that created the adapter and while the adapter reports
        /// Connected; before Connect it is false.
        /// </summary>
        public bool Connected() => _adapter != null && _adapter.ConnectionState == NamedPipeConnectionState.Connected;

        /// <summary>Hands the request to the broker; the handler gets the response.</summary>
        public bool DispatchRequest(Request request, ResponseHandler handler)
        {
            // Before Connect there is no broker, so the request is refused with false and the
            // handler is never called.
            if (_messageBroker == null) return false;
            _messageBroker.DispatchRequest(request, handler);
            return true;
        }

        public bool RegisterSubscription(ResourceLocation location, NotificationHandler handler) =>
            _messageBroker != null && !string.IsNullOrEmpty(_messageBroker.CreateSubscription(location, handler));

        private void Register<T>(BaseResourceRepository<T> repository, string path) where T : class
        {
            // The location joins the broker's host name with the path, such as "/quickactions",
            // and every message the broker routes there is passed to the provider, which reads and
            // writes the repository.
            var provider = new ResourceProvider<T>(repository, new ResourceLocation { Host = _messageBroker.HostName, Path = path }, _messageBroker);
            _registered.Add(_messageBroker.RegisterResource(provider.ResourceLocation, r => provider.HandleMessage(r)));
        }

        private static PipeSecurity CreatePipeSecurity()
        {
            // The current user gets full control, LocalSystem read and write, and any
            // authenticated user read access only.
            var ps = new PipeSecurity();
            ps.AddAccessRule(new PipeAccessRule(WindowsIdentity.GetCurrent().User, PipeAccessRights.FullControl, AccessControlType.Allow));
            ps.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null), PipeAccessRights.ReadWrite, AccessControlType.Allow));
            ps.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null), PipeAccessRights.Read, AccessControlType.Allow));
            return ps;
        }

        public void Dispose()
        {
            if (_messageBroker != null)
                _registered.ForEach(id => _messageBroker.UnregisterResource(id));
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
                    // The token's process id leads to the client's main module file, and the
                    // subject of the certificate that file is signed with decides the result.
                    var file = Process.GetProcessById(token.ProcessId).MainModule.FileName;
                    var subject = System.Security.Cryptography.X509Certificates.X509Certificate.CreateFromSignedFile(file).Subject;
                    // Accepted when the subject contains the organization text the code checks
                    // for, ignoring case; any exception, such as a process that has exited, denied
                    // access or an unsigned file, ends in Rejected.
                    return subject.IndexOf("O=Dalrotia", StringComparison.OrdinalIgnoreCase) >= 0 ? NamedPipeAuthenticationResult.Accepted : NamedPipeAuthenticationResult.Rejected;
                }
                catch (Exception)
                {
                    return NamedPipeAuthenticationResult.Rejected;
                }
            }
        }

        private class PipeClientTokenExtractor : INamedPipeAuthTokenExtractor
        {
            [DllImport("kernel32.dll", SetLastError = true)]
            private static extern bool GetNamedPipeClientProcessId(IntPtr pipe, out uint clientProcessId);

            public NamedPipeAuthenticationToken Extract(PipeStream pipeStream)
            {
                // Windows reports the id of the process on the client end of this pipe, and the
                // token carries it to Authenticate.
                GetNamedPipeClientProcessId(pipeStream.SafePipeHandle.DangerousGetHandle(), out var id);
                return new NamedPipeAuthenticationToken { ProcessId = (int)id };
            }
        }
    }
}
