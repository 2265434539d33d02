/*
 * Keeps an in-memory cache of backend app resources keyed by ID, guarded by a lock, and serves it
 * as the app resource repository. On construction it registers itself with the global resource
 * provider and subscribes to backend app notifications: a DELETE notification removes the entry
 * and any other verb stores the payload. A read that misses the cache fetches the app
 * synchronously from the backend and keeps the result.
 */
using Dalrotia.Acp.Resources.ConnectServices;
namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;

    using Dalrotia.Acp;
    using Dalrotia.Acp.Messages;
    using Dalrotia.Acp.Messages.JsonApi;
    using Dalrotia.OE.WinCore;
    using Dalrotia.OE.WinCore.AcpMessageProvider;
    using Dalrotia.OE.WinCore.Interface;
    using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;
    using Dalrotia.OE.WinCore.Utility;

    [Export(typeof(IResourceRepository<App>))]
    public class BackendAppRepository : BaseResourceRepository<App>
    {
        private readonly IGlobalResourceProvider globalResourceProvider;
        private readonly IAcpMessageBroker messageBroker;
        private readonly ISynchronizedAcpRequester synchronizedAcpRequester;
        private readonly Lazy<ILogger> logger = new Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);
        private readonly object lockObject = new object();
        /// <summary>
        /// Keyed by resource ID; every read and write of it is taken under lockObject.
        /// </summary>
        private readonly Dictionary<string, Resource<App>> cache = new Dictionary<string, Resource<App>>();

        [ImportingConstructor]
        public BackendAppRepository(
            IGlobalResourceProvider globalResourceProvider,
            IAcpMessageBroker messageBroker,
            ISynchronizedAcpRequester synchronizedAcpRequester)
        {
            this.globalResourceProvider = globalResourceProvider;
            this.messageBroker = messageBroker;
            this.synchronizedAcpRequester = synchronizedAcpRequester;

            // Both calls hand out this instance, so they come after the fields are assigned; a
            // notification delivered during subscription already finds the broker and cache in
            // place.
            this.RegisterResourceRepository();
            this.SubscribeForNotification();
        }

        public override Resource<App> Create(Resource<App> resource)
        {
            lock (this.lockObject)
            {
                // The indexer replaces an entry with the same ID instead of throwing, so repeated
                // notifications for one app simply refresh it.
                this.cache[resource.Id] = resource;
            }

            return resource;
        }

        public override List<Resource<App>> ReadAll(string filter)
        {
            lock (this.lockObject)
            {
                // filter is not needed at the moment
                return this.cache.Values.ToList();
            }
        }

        public override Resource<App> Read(string id)
        {
            lock (this.lockObject)
            {
                if (this.cache.ContainsKey(id))
                {
                    return this.cache[id];
                }

                // For id 42 and a current language name of en, this builds /v2/apps/42?lang=en.
                string url = $"/v2/apps/{id}" + $"?lang={OeProductInfo.Instance.CurrentLanguageName}";
                var request = Request.Create("GET", "backend", url);

                // The lock stays held during this blocking request, so other cache calls wait for
                // it; this also keeps any other write from inserting the same ID meanwhile, so the
                // Add below cannot meet a duplicate key.
                Resource<App> appResource = this.synchronizedAcpRequester.Request<App>(request);

                this.cache.Add(id, appResource);
                return appResource;
            }
        }

        public override void Delete(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                this.logger.Value.Debug("Not possible to delete app in backendapprepository. ID is null or empty.");
                return;
            }

            lock (this.lockObject)
            {
                // Removing an ID that is not cached leaves the cache unchanged.
                this.cache.Remove(id);
            }
        }

        private void RegisterResourceRepository()
        {
            // The repository is registered under the backend-cached host, while the fetch and the
            // subscription use backend.
            var location = new ResourceLocation
                               {
                                   Host = "backend-cached",
                                   Path = "/v2/apps"
                               };
            this.globalResourceProvider.RegisterResourceRepository<App>(this, location);
        }

        private void SubscribeForNotification()
        {
            var queryLocation = new ResourceLocation
                                    {
                                       Host = "backend", Path = "/v2/apps"
                                    };

            this.messageBroker.CreateSubscription<App>(queryLocation, AppsNotificationHandler);
        }

        internal void AppsNotificationHandler(Notification<App> notification)
        {
            if (notification.Verb == "DELETE")
            {
                // Only the exact verb DELETE removes; every other verb goes through Create and
                // overwrites the cached entry.
                Delete(notification.Payload.Data.Id);
            }
            else
            {
                Create(notification.Payload.Data);
            }
        }
    }
}
