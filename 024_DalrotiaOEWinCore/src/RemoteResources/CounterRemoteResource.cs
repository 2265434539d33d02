/*
 * Remote resource for Counter objects at the backend path /v2/counters, exported to MEF as
 * IRemoteResource<Counter>. The importing constructor only forwards the broker, the synchronized
 * requester and this location to RemoteResource<T>. It adds no cache invalidation of its own.
 */
using System.ComponentModel.Composition;
using Dalrotia.Acp;
using Dalrotia.OE.WinCore.AcpMessageProvider;
using Dalrotia.OE.ServiceHost.RemoteResources; // (build) the base RemoteResource<T> stands in the service host
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;

namespace Dalrotia.OE.WinCore.RemoteResources
{
    [Export(typeof(IRemoteResource<Counter>))]
    public class CounterRemoteResource : RemoteResource<Counter>
    {
        [ImportingConstructor]
        public CounterRemoteResource(IAcpMessageBroker acpMessageBroker,
                                     ISynchronizedAcpRequester synchronizedAcpRequester)
            : base(acpMessageBroker, synchronizedAcpRequester, new ResourceLocation("backend", "/v2/counters"))
        {
        }
    }
}
