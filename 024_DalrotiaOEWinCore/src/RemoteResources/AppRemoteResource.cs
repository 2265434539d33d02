/*
 * Remote resource for App objects at the backend path /v2/apps, built by MEF with its broker and
 * synchronized requester forwarded to RemoteResource<T>. It has no Invalidate method and is not
 * exported as a cache invalidator.
 */
using System.ComponentModel.Composition;
using Dalrotia.Acp;
using Dalrotia.Acp.Resources.ConnectServices;
using Dalrotia.OE.WinCore.AcpMessageProvider;

namespace Dalrotia.OE.WinCore.RemoteResources
{
    [Export(typeof(IRemoteResource<App>))]
    public class AppRemoteResource : RemoteResource<App>
    {
        [ImportingConstructor]
        public AppRemoteResource(IAcpMessageBroker acpMessageBroker,
                                 ISynchronizedAcpRequester synchronizedAcpRequester)
            : base(acpMessageBroker, synchronizedAcpRequester, new ResourceLocation("backend", "/v2/apps"))
        {
        }
    }
}
