/*
 * Routes the requests for one resource location to a repository and answers them through the
 * message broker. HandleMessage hands the request to RequestDispatcher.Answer, which splits the
 * path into an optional id and a query and then calls the provider's switch on the verb. Any
 * exception thrown by that switch comes back as an error response. The synchronous provider sends
 * one response per request and also turns the repository's change events into notifications. The
 * asynchronous provider returns null from its switch for POST and GET, so the repository's
 * callbacks send the response later.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Dalrotia.Acp.Messages;
using Dalrotia.Acp.Messages.JsonApi;

namespace Dalrotia.Acp
{
    /// <summary>Something that answers the requests for one resource location.</summary>
    public interface IResourceProvider
    {
        ResourceLocation ResourceLocation { get; }

        /// <summary>
        /// The providers shown here ignore a null request and send their answer to the broker
        /// instead of returning it.
        /// </summary>
        void HandleMessage(Request request);
    }

    /// <summary>
    /// Serves a repository at a location: maps the request verb to the repository operation, sends
    /// the response back through the broker, and publishes the repository's Created/Updated/Deleted
    /// events as POST/PUT/DELETE notifications from that location.
    /// </summary>
    public class ResourceProvider<T> : IResourceProvider where T : class
    {
        private readonly IResourceRepository<T> repository;
        private readonly IAcpMessageBroker messageBroker;

        public ResourceProvider(IResourceRepository<T> repository, ResourceLocation resourceLocation, IAcpMessageBroker messageBroker)
        {
            this.repository = repository;
            this.messageBroker = messageBroker;
            ResourceLocation = resourceLocation;
            // The handlers are attached once and not detached here, so every change the repository
            // raises is published, including changes made while answering a request below.
            repository.Created += (s, e) => Notify("POST", e.ResourceId, e.ResourceType, e.CreatedResource);
            repository.Updated += (s, e) => Notify("PUT", e.ResourceId, e.ResourceType, e.UpdatedResource);
            // A deletion carries no attributes, so the notification's resource holds only the id
            // and the type.
            repository.Deleted += (s, e) => Notify("DELETE", e.ResourceId, e.ResourceType, null);
        }

        public ResourceLocation ResourceLocation { get; private set; }

        public void HandleMessage(Request request)
        {
            if (request == null)
            {
                return;
            }

            // Answer passes an id, which is null when the path names the location itself, and the
            // query as filter. The broker gets either what the switch returns or the error
            // response for an exception it throws.
            messageBroker.HandleResponse(RequestDispatcher.Answer(request, ResourceLocation, (id, filter) =>
            {
                switch (request.Verb)
                {
                    case "GET":
                        // GET with an id reads one resource. Without an id it reads the collection
                        // filtered by the query, and a null result from ReadAll is sent as an
                        // empty list rather than as null.
                        return id != null
                            ? Response.Create(request.Id, HttpStatusCode.OK, repository.Read(id))
                            : (Response)Response.CreateCollection(request.Id, HttpStatusCode.OK, repository.ReadAll(filter) ?? new List<Resource<T>>());
                    case "POST":
                        // GetData throws a BadRequest ResourceReadException when the payload is
                        // missing, and Answer turns it into an error response. The path id is used
                        // only when the payload has none.
                        return Response.Create(request.Id, HttpStatusCode.Created, repository.Create(RequestDispatcher.GetData<T>(request, id)));
                    case "PUT":
                        return Response.Create(request.Id, HttpStatusCode.OK, repository.Update(id, RequestDispatcher.GetData<T>(request, id)));
                    case "DELETE":
                        // DELETE on the location itself deletes everything the query filter
                        // matches. Either way the response has no body.
                        if (id != null) repository.Delete(id);
                        else repository.DeleteAll(filter);
                        return Response.Create(request.Id, HttpStatusCode.NoContent);
                    default:
                        // Any other verb, such as PATCH, gets 405 and the repository is not
                        // touched.
                        return Response.Create(request.Id, HttpStatusCode.MethodNotAllowed);
                }
            }));
        }

        /// <summary>
        /// The notification comes from this provider's path and host, not from the path of the
        /// changed item.
        /// </summary>
        private void Notify(string verb, string id, string type, T attributes)
        {
            var resource = new Resource<T> { Id = id, Type = type, Attributes = attributes };
            messageBroker.DispatchNotification(Notification.Create(verb, ResourceLocation.Path, ResourceLocation.Host, new SingleResourceDocument<T> { Data = resource }));
        }
    }

    /// <summary>Serves an asynchronous repository: POST creates, GET reads all, each answering through its callbacks.</summary>
    /// <summary>
    /// A provider whose repository runs only while the provider serves it: the repository is started when the provider
    /// is created and stopped with it (used by the service host's substitute repositories, 061).
    /// </summary>
    public class StartStopableResourceProvider<T> : ResourceProvider<T>, IStartStopable where T : class
    {
        private readonly IStartStopable repository;

        public StartStopableResourceProvider(IResourceRepository<T> repository, ResourceLocation resourceLocation, IAcpMessageBroker messageBroker)
            : base(repository, resourceLocation, messageBroker)
        {
            // This is the same object the base class holds. The explicit cast throws
            // InvalidCastException if the repository does not implement IStartStopable.
            this.repository = (IStartStopable)repository;
            // The base constructor has already subscribed to the repository's events, so any
            // change raised during Start is already published.
            Start();
        }

        public void Start() => repository.Start();

        /// <summary>
        /// Nothing in this class calls Stop, so the owner has to call it.
        /// </summary>
        public void Stop() => repository.Stop();
    }

    /// <summary>
    /// Only POST and GET are served. An id in the path only fills a POSTed resource's missing id.
    /// </summary>
    public class AsyncResourceProvider<T> : IResourceProvider where T : class
    {
        private readonly IResourceRepositoryAsync<T> repository;
        private readonly IAcpMessageBroker messageBroker;

        public AsyncResourceProvider(IResourceRepositoryAsync<T> repository, ResourceLocation resourceLocation, IAcpMessageBroker messageBroker)
        {
            this.repository = repository;
            this.messageBroker = messageBroker;
            ResourceLocation = resourceLocation;
        }

        public ResourceLocation ResourceLocation { get; private set; }

        public void HandleMessage(Request request)
        {
            if (request == null)
            {
                return;
            }

            // Both asynchronous calls share this handler, so a failure reported after
            // HandleMessage has returned still reaches the broker with the request's id.
            Action<Exception> onError = ex => messageBroker.HandleResponse(RequestDispatcher.ToErrorResponse(request.Id, ex));
            var immediate = RequestDispatcher.Answer(request, ResourceLocation, (id, filter) =>
            {
                switch (request.Verb)
                {
                    case "POST":
                        repository.Create(RequestDispatcher.GetData<T>(request, id), created => messageBroker.HandleResponse(Response.Create(request.Id, HttpStatusCode.Created, created)), onError);
                        // Null tells the code below that the callback, not this method, sends the
                        // response.
                        return null;
                    case "GET":
                        // GET always reads the collection with the query filter, even when the
                        // path carries an id.
                        repository.ReadAll(filter, all => messageBroker.HandleResponse(Response.CreateCollection(request.Id, HttpStatusCode.OK, all)), onError);
                        return null;
                    default:
                        return Response.Create(request.Id, HttpStatusCode.MethodNotAllowed);
                }
            });

            // A non-null value is either a 405 or an error response from Answer, for example the
            // BadRequest that GetData throws before Create is ever called.
            if (immediate != null)
            {
                messageBroker.HandleResponse(immediate);
            }
        }
    }

    internal static class RequestDispatcher
    {
        /// <summary>
        /// Splits the request path into the id below the provider's location (null when the request
        /// names the location itself) and the query, runs the operation, and turns exceptions into
        /// error responses.
        /// </summary>
        public static Response Answer(Request request, ResourceLocation location, Func<string, string, Response> operation)
        {
            // The request is parsed the same way as the provider's location, so their BasePath and
            // Query can be compared.
            var target = new ResourceLocation(request.Host, request.Path);
            var basePath = (location?.BasePath ?? string.Empty).TrimEnd('/');
            var rest = target.BasePath ?? string.Empty;
            string id = null;
            // Example: the location "/v2/devices/" is trimmed to "/v2/devices". The request
            // "/v2/devices/abc%20d/" leaves "abc%20d/", which is trimmed to "abc%20d" and
            // unescaped to "abc d". The required "/" keeps "/v2/devicesX" from matching, and the
            // comparison ignores case.
            if (rest.Length > basePath.Length && rest.StartsWith(basePath + "/", StringComparison.OrdinalIgnoreCase))
            {
                id = Uri.UnescapeDataString(rest.Substring(basePath.Length + 1).TrimEnd('/'));
            }

            try
            {
                // A request for "/v2/devices/" leaves an empty id, which is passed as null just
                // like a request for the location itself.
                return operation(string.IsNullOrEmpty(id) ? null : id, target.Query);
            }
            catch (Exception ex)
            {
                return ToErrorResponse(request.Id, ex);
            }
        }

        public static Resource<T> GetData<T>(Request request, string id)
        {
            Resource<T> data;
            try
            {
                // A payload that fails to parse is treated like a missing one, so both end in the
                // same BadRequest.
                data = request.GetPayloadData<T>(request);
            }
            catch (Exception)
            {
                data = null;
            }

            if (data == null || data.Attributes == null)
            {
                throw new ResourceReadException(HttpStatusCode.BadRequest, new Error { Title = "Bad request", Detail = "The request carries no resource." });
            }

            // An id in the payload wins over the path id, which only fills a missing one.
            if (data.Id == null)
            {
                data.Id = id;
            }

            return data;
        }

        /// <summary>
        /// A ResourceReadException keeps its own status and errors. Any other exception becomes a
        /// 500 with the exception's type name as title and its message as detail.
        /// </summary>
        public static Response ToErrorResponse(string requestId, Exception ex)
        {
            var readException = ex as ResourceReadException;
            return readException != null
                ? Response.CreateError(requestId, readException.StatusCode, readException.Errors)
                : Response.CreateError(requestId, HttpStatusCode.InternalServerError, new[] { new Error { Title = ex.GetType().Name, Detail = ex.Message } });
        }
    }
}
