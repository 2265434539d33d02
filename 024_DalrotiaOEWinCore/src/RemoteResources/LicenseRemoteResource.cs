/*
 * Remote resource for License objects at the backend path /v2/licenses, composed by MEF and backed
 * by RemoteResource<T>. It is also exported as IRemoteResourceCacheInvalidator.
 */
using System.ComponentModel.Composition;
using Dalrotia.Acp;
using Dalrotia.Acp.Resources.ConnectServices;
using Dalrotia.OE.WinCore.AcpMessageProvider;

namespace Dalrotia.OE.WinCore.RemoteResources
{
    [Export(typeof(IRemoteResource<License>))]
    [Export(typeof(IRemoteResourceCacheInvalidator))]
    public class LicenseRemoteResource : RemoteResource<License>, IRemoteResourceCacheInvalidator
    {
        [ImportingConstructor]
        public LicenseRemoteResource(IAcpMessageBroker acpMessageBroker,
                                     ISynchronizedAcpRequester synchronizedAcpRequester)
            : base(acpMessageBroker, synchronizedAcpRequester, new ResourceLocation("backend", "/v2/licenses"))
        {
        }

        public void Invalidate()
        {
            // Empties the inherited ResourceCache of license entries.
            ResourceCache.Clear();
        }
    }
}
