/*
 * Serves a resource under a proxy location by forwarding requests to an original location, caching
 * successful responses per resource location and answering repeat requests from that cache.
 * Construction subscribes to each cache-clear notification location before it registers the proxy
 * resource with the broker. When a forwarded request is answered, every pending request for the
 * same location receives its own clone of the response with its own Id. Any notification on a
 * subscribed location empties the whole cache, and one sent by the original resource is re-sent
 * with the proxy host as sender.
 */
using Dalrotia.Acp;
using Dalrotia.Acp.Extensions;
using Dalrotia.Acp.Messages;
using System.Collections.Generic;
using System.Linq;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    public abstract partial class ProxyRepository
    {
        /// <summary>
        /// Broker response callbacks and notification handlers both reach this cache, so it locks
        /// internally on every call.
        /// </summary>
        private readonly ResponseCache responseCache = new ResponseCache();
        /// <summary>
        /// Requests waiting for a forwarded answer; GetAndRemovePendingRequests locks on this list
        /// itself while it selects and removes.
        /// </summary>
        private readonly List<Request> pendingRequests = new List<Request>();
        private readonly IAcpMessageBroker messageBroker;
        private readonly ResourceLocation proxyResourceLocation;
        private readonly ResourceLocation originalResourceLocation;
        private readonly ResourceLocation[] clearCacheNotificationResourceLocations;
        /// <summary>
        /// Stores one response per resource location; both Get and Add clone, so a caller that
        /// edits its response never changes the cached copy.
        /// </summary>
        private class ResponseCache
        {
            private readonly object lockObject = new object();
            private readonly Dictionary<ResourceLocation, Response> responseCache = new Dictionary<ResourceLocation, Response>();

            public void Clear()
            {
                lock (lockObject)
                {
                    responseCache.Clear();
                }
            }

            public bool Get(Request request, out Response response)
            {
                lock (lockObject)
                {
                    var resourceLocation = request.ResourceLocation;
                    Response cachedResponse;
                    var found = responseCache.TryGetValue(resourceLocation, out cachedResponse);
                    if (found)
                    {
                        // The clone takes the caller's request Id, so a response cached for one
                        // request answers a later request with that request's own Id.
                        response = Response.Clone(cachedResponse);
                        response.Id = request.Id;
                    }
                    else
                    {
                        response = null;
                    }
                    return found;
                }
            }

            public void Add(Request request, Response response)
            {
                lock (lockObject)
                {
                    var resourceLocation = request.ResourceLocation;
                    // A later success for the same location overwrites the earlier entry.
                    responseCache[resourceLocation] = Response.Clone(response);
                }
            }
        }

        protected ProxyRepository(IAcpMessageBroker messageBroker, ResourceLocation proxyResourceLocation, ResourceLocation originalResourceLocation, params ResourceLocation[] clearCacheNotificationResourceLocations)
        {
            this.messageBroker = messageBroker;
            this.proxyResourceLocation = proxyResourceLocation;
            this.originalResourceLocation = originalResourceLocation;
            this.clearCacheNotificationResourceLocations = clearCacheNotificationResourceLocations;

            // Subscriptions are created before the resource is registered, so the cache-clear
            // handlers exist before the broker can route any request here.
            EnableAutomaticCacheClear();
            RegisterResource();
        }

        private void RegisterResource()
        {
            messageBroker.RegisterResource(proxyResourceLocation, HandleRequest);
        }

        private void EnableAutomaticCacheClear()
        {
            foreach (var resourceLocation in clearCacheNotificationResourceLocations)
            {
                HandleNotification(resourceLocation);
            }
        }

        private bool SameRequestInPending(Request request)
        {
            return pendingRequests.Any(r => RequestsPointToSameLocation(r, request));
        }

        // returns false if there was no cached response and the response handler has not been called
        private bool HandleRequestFromCache(Request request, ResponseHandler responseHandler)
        {
            var found = responseCache.Get(request, out var response);
            if (!found)
            {
                return false;
            }

            responseHandler.Invoke(response);
            return true;
        }

        private bool RequestsPointToSameLocation(Request firstRequest, Request secondRequest)
        {
            return firstRequest.ResourceLocation == secondRequest.ResourceLocation;
        }

        private void ForwardRequestToOriginalSource(Request request, ResponseHandler responseHandler)
        {
            // Only the host is replaced; path and the rest of the request are kept, so the
            // original resource is reached at the same path as the proxy.
            var forwardedRequest = Request.Clone(request);
            forwardedRequest.Host = originalResourceLocation.Host;

            messageBroker.DispatchRequest(forwardedRequest, response =>
            {
                // Failed responses are not cached but are still passed on to the waiting requests
                // below.
                if (response.StatusCode.IsSuccess())
                {
                    responseCache.Add(request, response);
                }

                // The handler runs once per pending request at this location, each time with a
                // clone carrying that request's Id; three pending requests for one location get
                // three calls from one answer. The cache key above is the unforwarded request's
                // location, which is what ResponseCache.Get looks up.
                GetAndRemovePendingRequests(request).ForEach(r =>
                {
                    var resp = Response.Clone(response);
                    resp.Id = r.Id;
                    responseHandler.Invoke(resp);
                });
            });
        }

        private List<Request> GetAndRemovePendingRequests(Request request)
        {
            List<Request> result;
            lock (pendingRequests)
            {
                // Selecting and removing under one lock means two answers for the same location
                // cannot both deliver to one request.
                result = pendingRequests.Where(r => RequestsPointToSameLocation(r, request)).ToList();
                result.ForEach(r => pendingRequests.Remove(r));
            }
            return result;
        }

        private void HandleNotification(ResourceLocation resourceLocation)
        {
            messageBroker.CreateSubscription(resourceLocation, notification =>
            {
                // The whole cache is emptied, not only the entries for the notifying location.
                responseCache.Clear();
                if (NotificationIsFromOriginalResource(notification))
                {
                    ResendNotification(notification);
                }
            });
        }

        private bool NotificationIsFromOriginalResource(Notification notification)
        {
            // Sender is compared with the host, so a notification counts only if both host and
            // path match the original location.
            return notification.Sender == originalResourceLocation.Host
                   && notification.Path == originalResourceLocation.Path;
        }

        private void ResendNotification(Notification notification)
        {
            var forwardedNotification = Notification.Clone(notification);
            // Only the sender changes; path and content stay as received.
            forwardedNotification.Sender = proxyResourceLocation.Host;
            messageBroker.DispatchNotification(forwardedNotification);
        }
    }
}
