/*
 * Binds the device-licenses resource to the base proxy repository through the message broker.
 */
using Dalrotia.Acp;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    public class DeviceLicensesProxyRepository : ProxyRepository
    {
        /// <summary>
        /// Passes four locations: the cached host first, then backend entries, with an
        /// app-instances path between two device-licenses ones.
        /// </summary>
        public DeviceLicensesProxyRepository(IAcpMessageBroker messageBroker) : base(messageBroker,
            new ResourceLocation {Host = "backend-cached", Path = "/v2/device-licenses"},
            new ResourceLocation {Host = "backend", Path = "/v2/device-licenses"},
            new ResourceLocation {Host = "backend", Path = "/v2/app-instances"}, new ResourceLocation {Host = "backend", Path = "/v2/device-licenses"})
        {
        }
    }
}
