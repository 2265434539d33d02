/*
 * Remote resource for ProfileInfoData at the backend path /v2/users, built by MEF with its broker
 * and synchronized requester forwarded to RemoteResource<T>. It implements
 * IRemoteResourceCacheInvalidator, but its only Export attribute is
 * IRemoteResource<ProfileInfoData>.
 */
using System.ComponentModel.Composition;
using Dalrotia.Acp;
using Dalrotia.Acp.Resources.ConnectClient;
using Dalrotia.OE.WinCore.Interface; // (build) ProfileInfoData stands there
using Dalrotia.OE.WinCore.AcpMessageProvider;
using Dalrotia.OE.ServiceHost.RemoteResources; // (build) the base RemoteResource<T> stands in the service host

namespace Dalrotia.OE.WinCore.RemoteResources
{
    [Export(typeof(IRemoteResource<ProfileInfoData>))]
    public class UsersRemoteResource : RemoteResource<ProfileInfoData>, IRemoteResourceCacheInvalidator
    {
        [ImportingConstructor]
        public UsersRemoteResource(IAcpMessageBroker acpMessageBroker,
                                   ISynchronizedAcpRequester synchronizedAcpRequester)
            : base(acpMessageBroker, synchronizedAcpRequester, new ResourceLocation("backend", "/v2/users"))
        {
            
        }

        public void Invalidate()
        {
            // Clears the inherited ResourceCache of user profile entries.
            ResourceCache.Clear();
        }
    }
}
