/*
 * Routes requests between callers and the handlers registered for resource locations, remembers
 * who is waiting for each answer, and fans notifications out to subscribers. A dispatched request
 * first passes the proxy, which either answers it or calls Route. Route picks a substitute
 * provider or the most specific registration, records the response handler under the request id,
 * and runs the handler, which answers later through HandleResponse. All four dictionaries share
 * the one sync lock, and every callback (request handlers, subscribers, the not-found behaviour)
 * runs outside it. Requests that match no location go to the replaceable
 * ResourceNotFoundBehaviour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Dalrotia.Acp.Messages;
using Dalrotia.Acp.Messages.JsonApi;

namespace Dalrotia.Acp
{
    public class AcpMessageBroker : IAcpMessageBroker
    {
        /// <summary>
        /// Guards registrations, substitutes, subscriptions and pendingRequests together, so
        /// FindHandler sees substitutes and registrations in one consistent state.
        /// </summary>
        private readonly object sync = new object();
        private readonly IProxy proxy;
        /// <summary>
        /// Keyed by a fresh GUID per registration, so one location can be registered several times
        /// and each registration removed on its own.
        /// </summary>
        private readonly Dictionary<string, KeyValuePair<ResourceLocation, RequestHandler>> registrations = new Dictionary<string, KeyValuePair<ResourceLocation, RequestHandler>>();
        private readonly Dictionary<ResourceLocation, IResourceProvider> substitutes = new Dictionary<ResourceLocation, IResourceProvider>();
        private readonly Dictionary<string, KeyValuePair<ResourceLocation, NotificationHandler>> subscriptions = new Dictionary<string, KeyValuePair<ResourceLocation, NotificationHandler>>();
        /// <summary>
        /// Response handlers waiting for HandleResponse, keyed by request id; an entry leaves when
        /// its first response arrives.
        /// </summary>
        private readonly Dictionary<string, ResponseHandler> pendingRequests = new Dictionary<string, ResponseHandler>();

        /// <summary>
        /// Without a proxy argument, requests go straight to Route.
        /// </summary>
        public AcpMessageBroker(string hostName) : this(hostName, new TransparentProxy())
        {
        }

        /// <summary>The broker serves the list of its resources itself at /resources of its host.</summary>
        public AcpMessageBroker(string hostName, IProxy proxy)
        {
            HostName = hostName;
            // A null proxy also falls back to the pass-through proxy, so proxy is never null
            // afterwards.
            this.proxy = proxy ?? new TransparentProxy();
            ResourceNotFoundBehaviour = new NotFoundBehaviour();
            // Runs after ResourceNotFoundBehaviour is set because RegisterResource notifies it;
            // the default behaviour ignores the notice.
            RegisterResource(new ResourceLocation(hostName, "/resources"), AnswerResourcesRequest);
        }

        public string HostName { get; private set; }

        /// <summary>
        /// Route consults it for locations no handler matches, and it is told of each new
        /// registration or substitute.
        /// </summary>
        public IResourceNotFoundBehaviour ResourceNotFoundBehaviour { get; set; }

        public string RegisterResource(ResourceLocation resourceLocation, RequestHandler requestHandler)
        {
            var id = Guid.NewGuid().ToString();
            lock (sync)
            {
                // The GUID key is always new, so this adds and never replaces.
                registrations[id] = new KeyValuePair<ResourceLocation, RequestHandler>(resourceLocation, requestHandler);
            }

            // Called outside the lock, so a behaviour that replays queued requests runs their
            // handlers without holding the broker lock.
            ResourceNotFoundBehaviour?.OnResourceRegistered(resourceLocation);
            return id;
        }

        public string RegisterResource<T>(ResourceLocation resourceLocation, CollectionRequestHandler<T> requestHandler)
        {
            // The stored handler takes a plain Request and converts it to the typed collection
            // request on each call.
            return RegisterResource(resourceLocation, request => requestHandler(CollectionRequest<T>.ConvertFrom(request)));
        }

        public List<string> RegisterResource(IEnumerable<ResourceLocation> resourceLocations, RequestHandler requestHandler)
        {
            // Registers each location separately; the ids come back in input order, one per
            // location, and each must be unregistered on its own.
            return resourceLocations.Select(location => RegisterResource(location, requestHandler)).ToList();
        }

        public bool UnregisterResource(string registrationId)
        {
            lock (sync)
            {
                // A null id returns false instead of reaching Dictionary.Remove, which throws on a
                // null key.
                return registrationId != null && registrations.Remove(registrationId);
            }
        }

        public bool IsResourceRegistered(ResourceLocation resourceLocation)
        {
            // Uses the same lookup as Route, so a substitute counts as registered too.
            return FindHandler(resourceLocation) != null;
        }

        public void RegisterResourceProviderSubstitute(ResourceLocation resourceLocation, IResourceProvider resourceProvider)
        {
            lock (sync)
            {
                // One substitute per location; a second call for the same location replaces the
                // first.
                substitutes[resourceLocation] = resourceProvider;
            }

            // Notifies the behaviour exactly as a registration does, so queued requests for this
            // location can be replayed.
            ResourceNotFoundBehaviour?.OnResourceRegistered(resourceLocation);
        }

        public void UnregisterResourceProviderSubstitute(ResourceLocation resourceLocation)
        {
            lock (sync)
            {
                // Registrations at the same location are untouched; routing falls back to them
                // once the substitute is gone.
                substitutes.Remove(resourceLocation);
            }
        }

        public string CreateSubscription(ResourceLocation resourceLocation, NotificationHandler notificationHandler)
        {
            var id = Guid.NewGuid().ToString();
            lock (sync)
            {
                // Keyed by GUID like registrations, so several subscribers may watch the same
                // location.
                subscriptions[id] = new KeyValuePair<ResourceLocation, NotificationHandler>(resourceLocation, notificationHandler);
            }

            return id;
        }

        public string CreateSubscription<T>(ResourceLocation resourceLocation, NotificationHandler<T> notificationHandler)
        {
            return CreateSubscription(resourceLocation, notification => notificationHandler(Notification<T>.ConvertFrom(notification)));
        }

        public bool RemoveSubscription(string subscriptionId)
        {
            lock (sync)
            {
                return subscriptionId != null && subscriptions.Remove(subscriptionId);
            }
        }

        public bool HasSubscribers(ResourceLocation resourceLocation)
        {
            lock (sync)
            {
                // Unlike DispatchNotification, which only asks whether the subscription's location
                // matches, this also accepts the reverse match.
                return subscriptions.Values.Any(s => s.Key.CheckMatch(resourceLocation) || resourceLocation.CheckMatch(s.Key));
            }
        }

        public void DispatchRequest(Request request, ResponseHandler responseHandler)
        {
            // Hands Route over as the forward step, so a caching proxy can answer from its cache
            // or pass the request on to local handlers.
            proxy.DispatchRequest(request, responseHandler, Route);
        }

        public void DispatchRequest<T>(Request request, CollectionResponseHandler<T> responseHandler)
        {
            DispatchRequest(request, response => responseHandler(CollectionResponse<T>.ConvertFrom(response)));
        }

        public void DispatchRequest<T>(Request<T> request, ResponseHandler<T> responseHandler)
        {
            // The cast and the explicit ResponseHandler select the non-generic overload, which
            // goes through the proxy.
            DispatchRequest((Request)request, new ResponseHandler(response => responseHandler(Response<T>.ConvertFrom(response))));
        }

        public void HandleRequest(Request request, ResponseHandler responseHandler)
        {
            // Skips the proxy and goes straight to the local handlers;
            // QueueUnhandledRequestsBehaviour replays requests along this path.
            Route(request, responseHandler);
        }

        public void HandleRequest<T>(Request request, ResponseHandler<T> responseHandler)
        {
            HandleRequest(request, response => responseHandler(Response<T>.ConvertFrom(response)));
        }

        public void HandleResponse(Response response)
        {
            // A response without an id cannot be matched to a waiting caller and is dropped.
            if (response?.Id == null)
            {
                return;
            }

            ResponseHandler handler;
            lock (sync)
            {
                // An unknown or already answered id is ignored, so only the first response per
                // request reaches its handler.
                if (!pendingRequests.TryGetValue(response.Id, out handler))
                {
                    return;
                }

                pendingRequests.Remove(response.Id);
            }

            // Invoked after leaving the lock, so a slow handler does not hold up other threads
            // using the broker.
            handler?.Invoke(response);
        }

        public void DispatchNotification(Notification notification)
        {
            if (notification == null)
            {
                return;
            }

            List<NotificationHandler> handlers;
            lock (sync)
            {
                // Matching handlers are copied under the lock and called afterwards, so a handler
                // may subscribe or unsubscribe while the notification is being delivered.
                handlers = subscriptions.Values.Where(s => s.Key.CheckMatch(notification.ResourceLocation)).Select(s => s.Value).ToList();
            }

            foreach (var handler in handlers)
            {
                handler(notification);
            }
        }

        /// <summary>
        /// The response handler is kept under the request id until HandleResponse; the request goes
        /// to a substitute of its location, else to the most specific registered location.
        /// </summary>
        private void Route(Request request, ResponseHandler responseHandler)
        {
            var handler = FindHandler(request.ResourceLocation);
            if (handler == null)
            {
                // Nothing is recorded in pendingRequests here; the behaviour answers the response
                // handler itself or keeps the request.
                ResourceNotFoundBehaviour.HandleRequest(request, responseHandler);
                return;
            }

            lock (sync)
            {
                // Stored before the handler runs because a handler may answer synchronously
                // through HandleResponse, which needs the entry. A second request with the same id
                // replaces the earlier handler.
                pendingRequests[request.Id] = responseHandler;
            }

            try
            {
                handler(request);
            }
            catch (Exception ex)
            {
                // A throwing handler becomes a 500 answer carrying the exception's type name and
                // message; going through HandleResponse also clears the pending entry.
                HandleResponse(Response.CreateError(request.Id, HttpStatusCode.InternalServerError, new[] { new Error { Title = ex.GetType().Name, Detail = ex.Message } }));
            }
        }

        private RequestHandler FindHandler(ResourceLocation location)
        {
            lock (sync)
            {
                // Substitutes win over registrations even when a registration is more specific.
                // Among matches the longest BasePath wins: if registrations at /v2 and /v2/apps
                // both match /v2/apps/7, /v2/apps is chosen.
                var substitute = substitutes.Where(s => s.Key.CheckMatch(location)).OrderByDescending(s => s.Key.BasePath.Length).Select(s => s.Value).FirstOrDefault();
                if (substitute != null)
                {
                    return substitute.HandleMessage;
                }

                // Null when nothing matches, which Route treats as not found.
                return registrations.Values.Where(r => r.Key.CheckMatch(location)).OrderByDescending(r => r.Key.BasePath.Length).Select(r => r.Value).FirstOrDefault();
            }
        }

        private void AnswerResourcesRequest(Request request)
        {
            List<ResourceLocation> locations;
            lock (sync)
            {
                // Leaves out /resources on any host and lists a location once even when it is
                // registered several times; substitutes are not listed.
                locations = registrations.Values.Select(r => r.Key).Where(l => l.Path != "/resources").Distinct().ToList();
            }

            // Each resource's id is the location's text form and its attributes are the location
            // itself.
            var resources = locations.Select((l, i) => new Resource<ResourceLocation> { Id = l.ToString(), Type = "resources", Attributes = l });
            // Answered through HandleResponse because Route recorded this request's handler before
            // calling here.
            HandleResponse(Response.CreateCollection(request.Id, HttpStatusCode.OK, resources));
        }
    }

    /// <summary>The default: a request for an unknown location is answered with 404.</summary>
    public class NotFoundBehaviour : IResourceNotFoundBehaviour
    {
        public void HandleRequest(Request request, ResponseHandler responseHandler)
        {
            // Answers at once with a 404 naming the location; nothing is queued or recorded.
            responseHandler?.Invoke(Response.CreateError(request.Id, HttpStatusCode.NotFound, new[] { new Error { Title = "Resource not found", Detail = "No resource is registered at " + request.ResourceLocation } }));
        }

        public void OnResourceRegistered(ResourceLocation resourceLocation)
        {
        }
    }

    /// <summary>Keeps requests for unknown locations and sends them again once a matching resource is registered.</summary>
    public class QueueUnhandledRequestsBehaviour : IResourceNotFoundBehaviour
    {
        private readonly IAcpMessageBroker messageBroker;
        /// <summary>
        /// Each entry keeps the request with its original response handler, so the replayed answer
        /// still reaches the first caller.
        /// </summary>
        private readonly List<KeyValuePair<Request, ResponseHandler>> queue = new List<KeyValuePair<Request, ResponseHandler>>();

        public QueueUnhandledRequestsBehaviour(IAcpMessageBroker messageBroker)
        {
            this.messageBroker = messageBroker;
        }

        public void HandleRequest(Request request, ResponseHandler responseHandler)
        {
            lock (queue)
            {
                // The request waits here, unanswered, until a matching location is registered.
                queue.Add(new KeyValuePair<Request, ResponseHandler>(request, responseHandler));
            }
        }

        public void OnResourceRegistered(ResourceLocation resourceLocation)
        {
            List<KeyValuePair<Request, ResponseHandler>> ready;
            lock (queue)
            {
                // Chosen and removed under the queue lock, so each request is replayed once even
                // when two registrations arrive together.
                ready = queue.Where(q => resourceLocation.CheckMatch(q.Key.ResourceLocation)).ToList();
                ready.ForEach(q => queue.Remove(q));
            }

            // Replayed outside the queue lock via HandleRequest, which bypasses the proxy. If this
            // behaviour is the broker's own and the request still finds no handler, it returns to
            // the queue.
            ready.ForEach(q => messageBroker.HandleRequest(q.Key, q.Value));
        }
    }
}
