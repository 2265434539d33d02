/*
 * Remote resource for DeviceLicense objects at the backend path /v2/device-licenses, built by MEF
 * from a message broker and a synchronized requester passed to RemoteResource<T>. It is exported
 * both as IRemoteResource<DeviceLicense> and as IRemoteResourceCacheInvalidator.
 */
using System.ComponentModel.Composition;
using Dalrotia.Acp;
using Dalrotia.Acp.Resources.ConnectServices;
using Dalrotia.OE.WinCore.AcpMessageProvider;
using Dalrotia.OE.ServiceHost.RemoteResources; // (build) the base RemoteResource<T> stands in the service host

namespace Dalrotia.OE.WinCore.RemoteResources
{
    [Export(typeof(IRemoteResource<DeviceLicense>))]
    [Export(typeof(IRemoteResourceCacheInvalidator))]
    public class DeviceLicenseRemoteResource : RemoteResource<DeviceLicense>, IRemoteResourceCacheInvalidator
    {
        [ImportingConstructor]
        public DeviceLicenseRemoteResource(IAcpMessageBroker acpMessageBroker,
                                            ISynchronizedAcpRequester synchronizedAcpRequester)
            : base(acpMessageBroker, synchronizedAcpRequester, new ResourceLocation("backend", "/v2/device-licenses"))
        {
        }

        public void Invalidate()
        {
            // Drops every cached device license held in the inherited ResourceCache.
            ResourceCache.Clear();
        }
    }
}
