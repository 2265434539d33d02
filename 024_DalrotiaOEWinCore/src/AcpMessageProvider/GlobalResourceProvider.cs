/*
 * Wraps each synchronous or asynchronous resource repository in a provider bound to the injected
 * message broker. It then registers a handler with that broker for the repository's resource
 * location. The MEF export makes an instance available as IGlobalResourceProvider, and the
 * importing constructor supplies the broker. Registration always happens in two steps: build the
 * provider, then route broker requests for that location to its HandleMessage. This class makes no
 * duplicate-location check, so repeated registrations for one location are left to the broker.
 */
using System.ComponentModel.Composition;
using Dalrotia.Acp;
using Dalrotia.Acp.Messages.JsonApi;

namespace Dalrotia.OE.WinCore.AcpMessageProvider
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

        /// <summary>
        /// The compiler picks between the two public overloads by the repository interface passed,
        /// synchronous or asynchronous.
        /// </summary>
        public void RegisterResourceRepository<T>(IResourceRepository<T> resourceRepository, ResourceLocation resourceLocation) where T : class
        {
            ResourceProvider<T> resourceProvider = CreateResourceProvider(resourceRepository, resourceLocation);
            RegisterResourceProvider(resourceLocation, resourceProvider);
        }

        public void RegisterResourceRepository<T>(IResourceRepositoryAsync<T> resourceRepository, ResourceLocation resourceLocation) where T : class
        {
            AsyncResourceProvider<T> resourceProvider = CreateAsyncResourceProvider(resourceRepository, resourceLocation);
            RegisterResourceProvider(resourceLocation, resourceProvider);
        }

        private ResourceProvider<T> CreateResourceProvider<T>(IResourceRepository<T> resourceRepository, ResourceLocation resourceLocation) where T : class
        {
            return new ResourceProvider<T>(resourceRepository, resourceLocation, this.messageBroker);
        }


        private AsyncResourceProvider<T> CreateAsyncResourceProvider<T>(IResourceRepositoryAsync<T> resourceRepository, ResourceLocation resourceLocation) where T : class
        {
            return new AsyncResourceProvider<T>(resourceRepository, resourceLocation, this.messageBroker);
        }

        private void RegisterResourceProvider<T>(ResourceLocation resourceLocation, ResourceProvider<T> resourceProvider) where T : class
        {
            // The lambda captures the provider, so the provider stays reachable for as long as the
            // broker keeps this registration.
            messageBroker.RegisterResource(resourceLocation, req => resourceProvider.HandleMessage(req));
        }

        private void RegisterResourceProvider<T>(ResourceLocation resourceLocation, AsyncResourceProvider<T> resourceProvider) where T : class
        {
            messageBroker.RegisterResource(resourceLocation, req => resourceProvider.HandleMessage(req));
        }
    }
}
