/*
 * Remote resource for AppInstance objects at the backend path /v2/app-instances; MEF builds it and
 * hands the broker and synchronized requester straight to RemoteResource<T>. It is also exported
 * as IRemoteResourceCacheInvalidator.
 */
using System.ComponentModel.Composition;
using Dalrotia.Acp;
using Dalrotia.OE.WinCore.AcpMessageProvider;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;

namespace Dalrotia.OE.WinCore.RemoteResources
{
    [Export(typeof(IRemoteResource<AppInstance>))]
    [Export(typeof(IRemoteResourceCacheInvalidator))]
    public class AppInstanceRemoteResource : RemoteResource<AppInstance>, IRemoteResourceCacheInvalidator
    {
        [ImportingConstructor]
        public AppInstanceRemoteResource(IAcpMessageBroker acpMessageBroker,
                                         ISynchronizedAcpRequester synchronizedAcpRequester)
            : base(acpMessageBroker, synchronizedAcpRequester, new ResourceLocation("backend", "/v2/app-instances"))
        {
            
        }

        public void Invalidate()
        {
            // Empties the inherited cache of fetched app instances.
            ResourceCache.Clear();
        }
    }
}
