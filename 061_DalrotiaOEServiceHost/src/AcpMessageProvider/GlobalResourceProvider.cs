/*
 * Exported through MEF as the IGlobalResourceProvider, it hands resource registration and
 * notification dispatch to the injected ACP message broker. A registered repository is wrapped in
 * a ResourceProvider built from the first of its locations. That provider's HandleMessage is then
 * registered with the broker for every location in the list.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Dalrotia.Acp;
using Dalrotia.Acp.Messages;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost.AcpMessageProvider
{
    [Export(typeof(IGlobalResourceProvider))]
    public class GlobalResourceProvider : IGlobalResourceProvider
    {
        private readonly IAcpMessageBroker messageBroker;

        [ImportingConstructor]
        public GlobalResourceProvider(IAcpMessageBroker messageBroker)
        {
            this.messageBroker = messageBroker;
        }

        public void RegisterResourceRepository<T>(IResourceRepository<T> resourceRepository,
            List<ResourceLocation> resourceLocations) where T : class
        {
            // First() throws InvalidOperationException on an empty list, so callers must pass at
            // least one location; only that first location goes to the ResourceProvider.
            var resourceProvider = CreateResourceProvider(resourceRepository, resourceLocations.First());
            RegisterResourceProvider(resourceLocations, resourceProvider);
        }

        private ResourceProvider<T> CreateResourceProvider<T>(IResourceRepository<T> resourceRepository,
            ResourceLocation resourceLocation) where T : class
        {
            return new ResourceProvider<T>(resourceRepository, resourceLocation, messageBroker);
        }

        private void RegisterResourceProvider<T>(IEnumerable<ResourceLocation> resourceLocations,
            ResourceProvider<T> singleResourceProvider) where T : class
        {
            messageBroker.RegisterResource(resourceLocations, singleResourceProvider.HandleMessage);
        }

        public void DispatchNotification(Notification notification)
        {
            messageBroker.DispatchNotification(notification);
        }
    }
}
