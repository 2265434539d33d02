// The VPN service's ACP resources (quick actions, the actions the launcher posts back when one is clicked, the app
// status) under the broker host "vpn", and its link to the launcher (host "launcher" on its named pipe), as the other product
// hosts connect; the first commit calls them and declares none.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Security.AccessControl;
using System.Security.Principal;
using Dalrotia.Acp;
using Dalrotia.Acp.Endpoints;
using Dalrotia.Acp.Endpoints.NamedPipe;
using Dalrotia.Acp.Extensions;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.Acp.Resources;
using Dalrotia.Core;
using Dalrotia.VPN.Acp;
using ServiceStack.Text;

namespace Dalrotia.Messaging
{
    /// <summary>Owns the broker "vpn", the repositories published under it and the named-pipe link to the launcher.</summary>
    public sealed class ResourceHandler : IDisposable
    {
        public const string HostName = "vpn";
        /// <summary>
        /// The same instance is registered at /endpoints and handed to the NamedPipeAdapter in
        /// ConnectToLauncher, so the broker and the adapter share one endpoint list.
        /// </summary>
        private readonly EndpointRepository _endpointRepository = new EndpointRepository();
        /// <summary>
        /// Reached only through the broker at /vpnactions and through its Created event, to which
        /// QuickActionHandler subscribes in the constructor.
        /// </summary>
        private readonly VpnActionRepository _vpnActionRepository = new VpnActionRepository();
        /// <summary>
        /// Holds the id RegisterResource returns for each Register call, four after construction,
        /// so Dispose can unregister exactly these.
        /// </summary>
        private readonly List<string> _registered = new List<string>();
        /// <summary>
        /// Null until ConnectToLauncher runs; Dispose tolerates null through the ?. call.
        /// </summary>
        private DuplexNamedPipeChannel _channel;

        public ResourceHandler()
        {
            MessageBroker = new AcpMessageBroker(HostName);
            // QuickActionRepository and AppStatusRepository are property initializers, which run
            // before the constructor body, so both exist here; MessageBroker must also exist
            // before the handler and every Register call, because each ResourceProvider is built
            // with it.
            QuickActionHandler = new QuickActionHandler(QuickActionRepository, _vpnActionRepository);
            // Each call publishes a repository at host "vpn" plus the given path, e.g. the quick
            // actions end up at host vpn, path /quickactions.
            Register(_endpointRepository, "/endpoints");
            Register(QuickActionRepository, "/quickactions");
            Register(_vpnActionRepository, "/vpnactions");
            Register(AppStatusRepository, "/app-statuses");
        }

        public AcpMessageBroker MessageBroker { get; }
        public AppStatusRepository AppStatusRepository { get; } = new AppStatusRepository();
        public QuickActionRepository QuickActionRepository { get; } = new QuickActionRepository();
        public QuickActionHandler QuickActionHandler { get; }

        /// <summary>Connects to the launcher's pipe; a failure is logged and answered false.</summary>
        public bool ConnectToLauncher()
        {
            try
            {
                // A fresh GUID string is the channel's first argument on every call;
                // PipeClientTokenExtractor supplies the peer's process id, and
                // SignedPeerAuthentication accepts or rejects that process.
                _channel = new DuplexNamedPipeChannel(Guid.NewGuid().ToString(), CreatePipeSecurity(), new SignedPeerAuthentication(), new PipeClientTokenExtractor());
                // The adapter ties the channel to this broker: remote messages go to a
                // RemoteMessageProcessor for this broker and host, and endpoints are kept in the
                // shared _endpointRepository.
                var adapter = new NamedPipeAdapter(_channel, new HandshakeProcessor(),
                    new RemoteMessageProcessor(MessageBroker, new RemoteResourceRegistrator(MessageBroker), HostName), _endpointRepository, HostName);
                // The channel gets its adapter before Start, and Connect runs only after Start;
                // the calls keep this order.
                _channel.NamedPipeAdapter = adapter;
                _channel.Start();
                adapter.Connect("launcher", "Dalrotia.Launcher.AcpNamedPipe");
                // Success is read from ConnectionState as soon as Connect returns, so a link that
                // is not Connected at that moment gives false even without an exception.
                return adapter.ConnectionState == NamedPipeConnectionState.Connected;
            }
            catch (Exception e)
            {
                // Any exception from building, starting or connecting is logged as a warning and
                // answered false; _channel may already hold the new channel here, and Dispose
                // still disposes it.
                Log.Warning(e);
                return false;
            }
        }

        /// <summary>
        /// Wraps the repository in a ResourceProvider at HostName plus path and routes the broker's
        /// messages for that location to the provider's HandleMessage; T must be a reference type.
        /// </summary>
        private void Register<T>(BaseResourceRepository<T> repository, string path) where T : class
        {
            var provider = new ResourceProvider<T>(repository, new ResourceLocation { Host = HostName, Path = path }, MessageBroker);
            _registered.Add(MessageBroker.RegisterResource(provider.ResourceLocation, r => provider.HandleMessage(r)));
        }

        private static PipeSecurity CreatePipeSecurity()
        {
            // Grants the current user full control, LocalSystem read-write and authenticated users
            // read only on the pipe the channel creates.
            var ps = new PipeSecurity();
            ps.AddAccessRule(new PipeAccessRule(WindowsIdentity.GetCurrent().User, PipeAccessRights.FullControl, AccessControlType.Allow));
            ps.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null), PipeAccessRights.ReadWrite, AccessControlType.Allow));
            ps.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null), PipeAccessRights.Read, AccessControlType.Allow));
            return ps;
        }

        public void Dispose()
        {
            // Unregisters by the stored ids and then clears the list, so a second Dispose
            // unregisters nothing; the channel is disposed last.
            _registered.ForEach(id => MessageBroker.UnregisterResource(id));
            _registered.Clear();
            _channel?.Dispose();
        }

        /// <summary>Only a process whose image carries the maker's signature may use the link.</summary>
        private class SignedPeerAuthentication : INamedPipeAuthenticationService
        {
            /// <summary>
            /// Finds the peer process by the token's id, reads the Authenticode signer subject of
            /// its main module file, and accepts only if the subject contains the organization text
            /// in the check, ignoring case.
            /// </summary>
            public NamedPipeAuthenticationResult Authenticate(NamedPipeAuthenticationToken token)
            {
                // Any failure, such as a process that has already exited, an unreadable module or
                // an unsigned file, ends in Rejected instead of an exception.
                try
                {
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
                // Asks Windows for the process id of the client on this pipe handle; the uint is
                // cast to int for the token.
                GetNamedPipeClientProcessId(pipeStream.SafePipeHandle.DangerousGetHandle(), out var id);
                return new NamedPipeAuthenticationToken { ProcessId = (int)id };
            }
        }
    }

    /// <summary>The VPN's status section ("app_state") under /app-statuses: the state name and its text.</summary>
    public class AppStatusRepository : BaseResourceRepository<AppStatus>
    {
        /// <summary>
        /// One fixed resource with the id "app_state"; its Attributes stay null until the first
        /// Update.
        /// </summary>
        private readonly Resource<AppStatus> _status = new Resource<AppStatus> { Id = "app_state", Type = typeof(AppStatus).GetAcpTypeName() };

        /// <summary>
        /// Gives an empty list before the first Update and the single status afterwards; filter is
        /// ignored.
        /// </summary>
        public override List<Resource<AppStatus>> ReadAll(string filter) =>
            _status.Attributes == null ? new List<Resource<AppStatus>>() : new List<Resource<AppStatus>> { _status };

        public void Update(string status, string text)
        {
            // Each call sets a new AppStatus whose Section repeats the id and whose Value holds
            // exactly the keys "status" and "text"; e.g. Update("Connected", "Not connected")
            // stores both strings as given, without checking them.
            _status.Attributes = new AppStatus { Section = _status.Id, Value = new Dictionary<string, string> { { "status", status }, { "text", text } } };
            // Raises Updated on every call, the first one included; this repository never raises
            // Created.
            OnUpdated(new UpdatedEventArgs<AppStatus>(_status.Attributes, _status.Id, _status.Type));
        }
    }

    /// <summary>The quick actions under /quickactions, by id.</summary>
    public class QuickActionRepository : BaseResourceRepository<QuickAction>
    {
        /// <summary>
        /// Every method locks on this list before touching it.
        /// </summary>
        private readonly List<Resource<QuickAction>> _actions = new List<Resource<QuickAction>>();

        /// <summary>
        /// Returns a copy made under the lock, so callers can enumerate it while Save or DeleteAll
        /// change the list; filter is ignored.
        /// </summary>
        public override List<Resource<QuickAction>> ReadAll(string filter) { lock (_actions) return new List<Resource<QuickAction>>(_actions); }

        public void Save(string id, QuickAction action)
        {
            lock (_actions)
            {
                // Ids are compared by string equality, so a repeated id updates the existing
                // resource instead of adding a second one.
                var resource = _actions.Find(a => a.Id == id);
                if (resource == null)
                {
                    _actions.Add(new Resource<QuickAction> { Id = id, Type = typeof(QuickAction).GetAcpTypeName(), Attributes = action });
                    // A new id raises Created while the lock is still held and returns, so it
                    // never raises Updated as well.
                    OnCreated(new CreatedEventArgs<QuickAction>(action, id, typeof(QuickAction).GetAcpTypeName()));
                    return;
                }
                // An existing id only has its Attributes replaced; Updated is raised after the
                // lock is released.
                resource.Attributes = action;
            }
            OnUpdated(new UpdatedEventArgs<QuickAction>(action, id, typeof(QuickAction).GetAcpTypeName()));
        }

        /// <summary>Deletes the actions whose tag starts with the prefix (all for an empty prefix).</summary>
        public void DeleteAll(string tagPrefix)
        {
            List<Resource<QuickAction>> deleted;
            lock (_actions)
            {
                // A null tag counts as empty, so it matches only the empty prefix; e.g. prefix
                // "vpn" matches the tags "vpn" and "vpn.toggle" but not "myvpn", and "" matches
                // every action.
                deleted = _actions.FindAll(a => (a.Attributes.Tag ?? string.Empty).StartsWith(tagPrefix));
                // Removes exactly the Resource objects found above.
                _actions.RemoveAll(deleted.Contains);
            }
            // Deleted is raised for each removed action only after the lock is released, with its
            // id and type.
            deleted.ForEach(a => OnDeleted(new DeletedEventArgs(a.Id, a.Type)));
        }
    }

    /// <summary>What the launcher posts to /vpnactions when a VPN quick action is clicked.</summary>
    [DataContract(Name = "vpnaction")]
    public class VpnAction
    {
        /// <summary>
        /// The only field; QuickActionHandler writes the quick action's id here and Execute reads
        /// it back when the action is posted.
        /// </summary>
        [DataMember(Name = "id")]
        public string Id { get; set; }
    }

    /// <summary>Stores nothing: a created action only raises Created, which runs the quick action.</summary>
    public class VpnActionRepository : BaseResourceRepository<VpnAction>
    {
        /// <summary>
        /// Nothing is stored, so nothing can be read back; Created gets the posted VpnAction, id
        /// and type, and the resource is returned as received.
        /// </summary>
        public override Resource<VpnAction> Create(Resource<VpnAction> resource)
        {
            OnCreated(new CreatedEventArgs<VpnAction>(resource.Attributes, resource.Id, resource.Type));
            return resource;
        }
    }

    /// <summary>Publishes the VPN quick actions; a click comes back as a POST of its id to acp://vpn/vpnactions.</summary>
    public class QuickActionHandler
    {
        private readonly QuickActionRepository _repository;
        /// <summary>
        /// Keyed by VpnQuickAction.Id; Update overwrites the entry, so Execute runs the last object
        /// given for an id.
        /// </summary>
        private readonly Dictionary<string, VpnQuickAction> _actions = new Dictionary<string, VpnQuickAction>();

        public QuickActionHandler(QuickActionRepository repository, VpnActionRepository actionRepository)
        {
            _repository = repository;
            // The Created event carries the posted VpnAction, and its Id picks the action; a
            // missing VpnAction gives null, which Execute ignores.
            actionRepository.Created += (s, e) => Execute(e.CreatedResource?.Id);
        }

        /// <summary>
        /// Add and Update behave alike: both overwrite the entry and save the published action.
        /// </summary>
        public void Add(VpnQuickAction action) => Update(action);

        public void Update(VpnQuickAction action)
        {
            _actions[action.Id] = action;
            // The payload is a single-resource document whose VpnAction holds only the action's
            // id; serialized into ActionPayload, it is what comes back as the POST to /vpnactions.
            var payload = new SingleResourceDocument<VpnAction>
            {
                Data = new Resource<VpnAction> { Type = typeof(VpnAction).GetAcpTypeName(), Attributes = new VpnAction { Id = action.Id } }
            };
            // Saved under the same id as the dictionary entry, so a second Update for that id
            // replaces the published action instead of adding one.
            _repository.Save(action.Id, new QuickAction
            {
                Text = action.Text, Tag = action.Tag, Enabled = action.Enabled, ActionVerb = "POST", ActionUri = "acp://" + ResourceHandler.HostName + "/vpnactions",
                ActionPayload = JsonObject.Parse(JsonSerializer.SerializeToString(payload))
            });
        }

        /// <summary>Runs the action the launcher reports as clicked.</summary>
        public void Execute(string id)
        {
            // Runs only for a known id whose action is enabled at the moment of the click; the
            // action gets null, and a null Action does nothing.
            if (id != null && _actions.TryGetValue(id, out var action) && action.Enabled) action.Action?.Invoke(null);
        }
    }
}

namespace Dalrotia.VpnService.Properties
{
    /// <summary>The texts the service shows in the launcher.</summary>
    internal static class ResourcesVpnService
    {
        internal static string TurnOn => "Turn on VPN";
        internal static string Disconnect => "Turn off VPN";
        internal static string Connecting => "Connecting...";
        internal static string Disconnecting => "Disconnecting...";
        /// <summary>
        /// Holds a {0} placeholder that a caller fills with string.Format; the other texts are used
        /// as they are.
        /// </summary>
        internal static string StatusConnected => "Connected to {0}";
        internal static string StatusDisconnected => "Not connected";
    }
}
