/*
 * Wraps one backend collection as a typed remote resource, sending requests through an ACP message
 * broker (asynchronous) or a synchronized requester (blocking). Construction subscribes to server
 * notifications for the same location, and those notifications become created, changed and deleted
 * events. Every blocking collection fetch, and every successful asynchronous one, replaces a
 * single cached response. That cache is the baseline for deciding whether a resource's
 * relationships changed, so relationship-change events fire both from fetches and from PUT
 * notifications, compared against whichever collection was read last.
 */
using Dalrotia.Acp.Resources.ConnectServices;
using System;
using System.Linq;
using System.Net;
using Dalrotia.Acp;
using Dalrotia.Acp.Caching.Headers;
using Dalrotia.Acp.Extensions;
using Dalrotia.Acp.Messages;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.OE.WinCore.AcpMessageProvider;

namespace Dalrotia.OE.ServiceHost.RemoteResources
{
    /// <summary>
    /// This is the ServiceHost-side contract; RemoteResource implements it together with the
    /// WinCore contract of the same name, so one instance serves both imports.
    /// </summary>
    public interface IRemoteResource<T>
    {
        event EventHandler<global::Dalrotia.OE.WinCore.Interface.EventArgs<Resource<T>>> ResourceCreated;
        event EventHandler<global::Dalrotia.OE.WinCore.Interface.EventArgs<string>> ResourceDeleted;
        event EventHandler<global::Dalrotia.OE.WinCore.Interface.EventArgs<Resource<T>>> ResourceChanged;
        event EventHandler<global::Dalrotia.OE.WinCore.Interface.EventArgs<Resource<T>>> ResourceRelationshipsChanged;

        /// <summary>
        /// Appended after '?' to the path by the GetAll overloads that take no filter, by
        /// GetAllAsync and by Get; the filter overloads ignore it.
        /// </summary>
        string AdditionalGetRequestParameters { get; set; }

        void CreateAsync(Resource<T> resource, Action<HttpStatusCode, Resource<T>> handler);
        void DeleteAsync(string id, Action<HttpStatusCode> handler);
        void UpdateAsync(Resource<T> resource, Action<HttpStatusCode, Resource<T>> handler);

        CollectionResourceDocument<T> GetAll();
        CollectionResourceDocument<T> GetAll(CacheControlHeaderValue cacheControl);

        CollectionResourceDocument<T> GetAll(string filter);
        CollectionResourceDocument<T> GetAll(string filter, CacheControlHeaderValue cacheControl);

        void GetAllAsync(CollectionResponseHandler<T> responseHandler);

        Resource<T> Get(string id);
    }

    public abstract class RemoteResource<T> : IRemoteResource<T>, global::Dalrotia.OE.WinCore.RemoteResources.IRemoteResource<T>
    {
        private readonly IAcpMessageBroker acpMessageBroker;
        private readonly ResourceLocation resourceLocation;
        private readonly ISynchronizedAcpRequester synchronizedAcpRequester;

        /// <summary>
        /// Holds the last collection stored through CachedResponse; it is null until the first
        /// fetch and again after ResourceCache.Clear.
        /// </summary>
        private CollectionResourceDocument<T> cachedResponse;

        /// <summary>(build) What the WinCore remote resources clear when invalidated: the last collection read.</summary>
        protected ResourceCacheAccess ResourceCache => new ResourceCacheAccess(this);

        /// <summary>
        /// Clear writes the field directly and skips the CachedResponse setter, so clearing raises
        /// no events and the next fetch is treated as a first fetch, which also raises none.
        /// </summary>
        protected sealed class ResourceCacheAccess
        {
            private readonly RemoteResource<T> owner;

            internal ResourceCacheAccess(RemoteResource<T> owner) => this.owner = owner;

            public void Clear() => owner.cachedResponse = null;
        }

        protected RemoteResource(IAcpMessageBroker acpMessageBroker, ISynchronizedAcpRequester synchronizedAcpRequester, ResourceLocation resourceLocation)
        {
            this.acpMessageBroker = acpMessageBroker;
            this.resourceLocation = resourceLocation;
            this.synchronizedAcpRequester = synchronizedAcpRequester;

            // Because the subscription is made here, notifications can reach NotificationHandler,
            // and so the events, as soon as the instance exists, before any collection has been
            // cached.
            this.acpMessageBroker.CreateSubscription<T>(resourceLocation, NotificationHandler);
        }

        private CollectionResourceDocument<T> CachedResponse
        {
            get { return cachedResponse; }
            // Stores the new collection, then, unless there was no previous one, raises
            // ResourceRelationshipsChanged for each new entry that HasRelationshipChanged flags.
            // Example: the previous collection holds id 7 with relationships A, and the new one
            // holds id 7 with B plus id 9; events fire for 7 and 9. Entries that vanished raise
            // nothing here.
            set
            {
                var previousResponse = cachedResponse;
                cachedResponse = value;

                if (previousResponse == null)
                {
                    return;
                }

                foreach (var resource in value.Data.Where(resource => HasRelationshipChanged(previousResponse, resource)))
                    ResourceRelationshipsChanged?.Invoke(this, new global::Dalrotia.OE.WinCore.Interface.EventArgs<Resource<T>>(resource));
            }
        }

        /// <summary>
        /// Maps notification verbs onto events; any verb other than POST, PUT or DELETE is ignored.
        /// </summary>
        private void NotificationHandler(Notification<T> notification)
        {
            switch (notification.Verb)
            {
                case "POST":
                    ResourceCreated?.Invoke(this, new global::Dalrotia.OE.WinCore.Interface.EventArgs<Resource<T>>(notification.Payload.Data));
                    break;
                case "PUT":
                    ResourceChanged?.Invoke(this, new global::Dalrotia.OE.WinCore.Interface.EventArgs<Resource<T>>(notification.Payload.Data));

                    // With no cached collection yet, HasRelationshipChanged finds no old entry and
                    // reports a change, so each PUT then also raises ResourceRelationshipsChanged.
                    // Notifications never update the cache itself.
                    if (HasRelationshipChanged(CachedResponse, notification.Payload.Data))
                        ResourceRelationshipsChanged?.Invoke(this,
                            new global::Dalrotia.OE.WinCore.Interface.EventArgs<Resource<T>>(notification.Payload.Data));

                    break;
                case "DELETE":
                    ResourceDeleted?.Invoke(this, new global::Dalrotia.OE.WinCore.Interface.EventArgs<string>(notification.Payload.Data.Id));
                    break;
            }
        }

        public event EventHandler<global::Dalrotia.OE.WinCore.Interface.EventArgs<Resource<T>>> ResourceCreated;
        public event EventHandler<global::Dalrotia.OE.WinCore.Interface.EventArgs<string>> ResourceDeleted;
        public event EventHandler<global::Dalrotia.OE.WinCore.Interface.EventArgs<Resource<T>>> ResourceChanged;
        public event EventHandler<global::Dalrotia.OE.WinCore.Interface.EventArgs<Resource<T>>> ResourceRelationshipsChanged;

        public string AdditionalGetRequestParameters { get; set; }

        public void CreateAsync(Resource<T> resource, Action<HttpStatusCode, Resource<T>> handler)
        {
            var request = Request.Create<T>("POST", resourceLocation.Host, resourceLocation.Path, resource);

            this.acpMessageBroker.DispatchRequest(request, response => handler(response.StatusCode, response.Payload.Data));
        }

        public void DeleteAsync(string id, Action<HttpStatusCode> handler)
        {
            // The id is appended as a path segment, and the handler receives only the status code.
            var request = Request.Create("DELETE", resourceLocation.Host, $"{resourceLocation.Path}/{id}");

            this.acpMessageBroker.DispatchRequest(request, response => handler(response.StatusCode));
        }

        public void UpdateAsync(Resource<T> resource, Action<HttpStatusCode, Resource<T>> handler)
        {
            var request = Request.Create("PUT", resourceLocation.Host, $"{resourceLocation.Path}/{resource.Id}", resource);

            // A response without a payload gives the handler a null resource.
            this.acpMessageBroker.DispatchRequest(request, response => handler(response.StatusCode, response.Payload?.Data));
        }

        public CollectionResourceDocument<T> GetAll()
        {
            // When AdditionalGetRequestParameters is null or empty, the path ends in a bare '?'.
            var request = Request.Create("GET", resourceLocation.Host, $"{resourceLocation.Path}?{AdditionalGetRequestParameters}");

            var result = this.synchronizedAcpRequester.RequestCollection<T>(request).Payload;
            CachedResponse = result;

            return result;
        }

        public CollectionResourceDocument<T> GetAll(string filter)
        {
            // The filter is concatenated straight onto the path, so it must bring its own leading
            // '?', as GetBestLicense's does.
            var request = Request.Create("GET", resourceLocation.Host, $"{resourceLocation.Path}{filter}");

            var result = this.synchronizedAcpRequester.RequestCollection<T>(request).Payload;
            CachedResponse = result;

            return result;
        }

        public CollectionResourceDocument<T> GetAll(CacheControlHeaderValue cacheControl)
        {
            var request = Request.Create("GET", this.resourceLocation.Host, $"{resourceLocation.Path}?{AdditionalGetRequestParameters}");
            // The caller's cache-control header is the only difference from the parameterless
            // overload.
            request.Headers.CacheControl = cacheControl;

            var result = this.synchronizedAcpRequester.RequestCollection<T>(request).Payload;
            CachedResponse = result;
            return result;
        }

        public CollectionResourceDocument<T> GetAll(string filter, CacheControlHeaderValue cacheControl)
        {
            var request = Request.Create("GET", this.resourceLocation.Host, $"{this.resourceLocation.Path}{filter}");
            request.Headers.CacheControl = cacheControl;

            var result = this.synchronizedAcpRequester.RequestCollection<T>(request).Payload;
            CachedResponse = result;
            return result;
        }

        public void GetAllAsync(CollectionResponseHandler<T> responseHandler)
        {
            var request = Request.Create("GET", resourceLocation.Host, $"{resourceLocation.Path}?{AdditionalGetRequestParameters}");

            this.acpMessageBroker.DispatchRequest<T>(request, response =>
            {
                // Only a successful response replaces the cache, so a failure keeps the previous
                // baseline; the handler is called in both cases.
                if (response.StatusCode.IsSuccess())
                {
                    CachedResponse = response.Payload;
                }

                responseHandler(response);
            });
        }

        public Resource<T> Get(string id)
        {
            var request = Request.Create("GET", resourceLocation.Host, $"{resourceLocation.Path}/{id}?{AdditionalGetRequestParameters}");

            // Single reads neither consult nor update the cached collection.
            return this.synchronizedAcpRequester.Request<T>(request);
        }

        private bool HasRelationshipChanged(CollectionResourceDocument<T> previousResourceCollection, Resource<T> newResource)
        {
            // A null previous collection, or an id not found in it, yields no old entry, and that
            // counts as a change.
            var oldResource = previousResourceCollection?.Data.FirstOrDefault(resource => resource.Id == newResource.Id);
            if (oldResource == null)
            {
                return true;
            }

            // Relationships are compared by their ToString text rather than structurally, so equal
            // text means unchanged.
            return oldResource.Relationships.ToString() != newResource.Relationships.ToString();
        }
    }
}
