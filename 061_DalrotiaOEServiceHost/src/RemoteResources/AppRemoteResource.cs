/*
 * Gives MEF consumers the app collection at /v2/apps on the backend host; the fetching, caching
 * and change events come from RemoteResource, and the constructor only fixes the location that the
 * base class subscribes to.
 */
using Dalrotia.Acp.Resources.ConnectServices;
using System.ComponentModel.Composition;
using Dalrotia.Acp;
using Dalrotia.OE.WinCore.AcpMessageProvider;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;

namespace Dalrotia.OE.ServiceHost.RemoteResources
{
    [Export(typeof(IRemoteResource<App>))]
    [Export(typeof(global::Dalrotia.OE.WinCore.RemoteResources.IRemoteResource<App>))]
    public class AppRemoteResource : RemoteResource<App>
    {
        [ImportingConstructor]
        public AppRemoteResource(IAcpMessageBroker acpMessageBroker, ISynchronizedAcpRequester synchronizedAcpRequester)
            : base(acpMessageBroker, synchronizedAcpRequester, new ResourceLocation("backend", "/v2/apps"))
        {
        }
    }
}
