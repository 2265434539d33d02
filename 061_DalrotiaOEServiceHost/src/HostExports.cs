// The ACP message processor the WinCore AcpCommunicatorAdapter imports (the first commit exports
// none); it is the ACP library's RemoteMessageProcessor over the host's broker, for the "launcher" host.
using System.ComponentModel.Composition;
using Dalrotia.Acp;
using Dalrotia.Acp.Endpoints;
using Dalrotia.Acp.Endpoints.NamedPipe;

namespace Dalrotia.OE.ServiceHost
{
    public class HostExports
    {
        [ImportingConstructor]
        public HostExports(IAcpMessageBroker acpMessageBroker, IRemoteResourceRegistrator remoteResourceRegistrator, [Import("LauncherHost")] string localHost)
        {
            RemoteMessageProcessor = new RemoteMessageProcessor(acpMessageBroker, remoteResourceRegistrator, localHost);
        }

        [Export(typeof(IRemoteMessageProcessor))]
        public IRemoteMessageProcessor RemoteMessageProcessor { get; }
    }
}
