/*
 * Binds the shared remote-resource behaviour to the app-instance collection at /v2/app-instances
 * on the backend host, and exports it to MEF under both the ServiceHost and the WinCore
 * IRemoteResource contracts.
 */
using Dalrotia.Acp.Resources.ConnectServices;
using System.ComponentModel.Composition;
using Dalrotia.Acp;
using Dalrotia.OE.WinCore.AcpMessageProvider;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;

namespace Dalrotia.OE.ServiceHost.RemoteResources
{
    [Export(typeof (IRemoteResource<AppInstance>))]
    [Export(typeof(global::Dalrotia.OE.WinCore.RemoteResources.IRemoteResource<AppInstance>))]
    public class AppInstanceRemoteResource : RemoteResource<AppInstance>
    {
        [ImportingConstructor]
        public AppInstanceRemoteResource(IAcpMessageBroker acpMessageBroker,
            ISynchronizedAcpRequester synchronizedAcpRequester)
            : base(acpMessageBroker, synchronizedAcpRequester, new ResourceLocation("backend", "/v2/app-instances"))
        {
        }
    }
}
