/*
 * Contract that lets repositories register themselves for ACP resource locations and push
 * notifications through one shared provider.
 */
using System.Collections.Generic;
using Dalrotia.Acp;
using Dalrotia.Acp.Messages;

namespace Dalrotia.OE.ServiceHost.AcpMessageProvider
{
    public interface IGlobalResourceProvider
    {
        void RegisterResourceRepository<T>(IResourceRepository<T> resourceRepository,
            List<ResourceLocation> resourceLocations) where T : class;

        void DispatchNotification(Notification notification);
    }
}
