/*
 * Binds the app-instances resource to the base proxy repository through the message broker.
 */
using Dalrotia.Acp;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    public class AppInstancesProxyRepository : ProxyRepository
    {
        /// <summary>
        /// The first location points at the cached host; the other two repeat the same backend
        /// path.
        /// </summary>
        public AppInstancesProxyRepository(IAcpMessageBroker messageBroker) : base(messageBroker,
            new ResourceLocation {Host = "backend-cached", Path = "/v2/app-instances"},
            new ResourceLocation {Host = "backend", Path = "/v2/app-instances"},
            new ResourceLocation {Host = "backend", Path = "/v2/app-instances"})
        {
        }
    }
}
