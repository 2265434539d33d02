using System.Collections.Generic;
using Dalrotia.Acp.Messages;
using Dalrotia.Acp.Messages.JsonApi;

namespace Dalrotia.Acp
{
    /// <summary>
    /// The ACP hub of one process: resources are registered at locations, requests are routed to
    /// the handler of their location and answered through HandleResponse, notifications go to the
    /// subscribers of their location.
    /// </summary>
    public interface IAcpMessageBroker
    {
        string HostName { get; }

        IResourceNotFoundBehaviour ResourceNotFoundBehaviour { get; set; }

        string RegisterResource(ResourceLocation resourceLocation, RequestHandler requestHandler);

        /// <summary>Registers a handler that receives the requests as collection requests of T.</summary>
        string RegisterResource<T>(ResourceLocation resourceLocation, CollectionRequestHandler<T> requestHandler);

        List<string> RegisterResource(IEnumerable<ResourceLocation> resourceLocations, RequestHandler requestHandler);

        bool UnregisterResource(string registrationId);

        bool IsResourceRegistered(ResourceLocation resourceLocation);

        void RegisterResourceProviderSubstitute(ResourceLocation resourceLocation, IResourceProvider resourceProvider);

        void UnregisterResourceProviderSubstitute(ResourceLocation resourceLocation);

        string CreateSubscription(ResourceLocation resourceLocation, NotificationHandler notificationHandler);

        string CreateSubscription<T>(ResourceLocation resourceLocation, NotificationHandler<T> notificationHandler);

        bool RemoveSubscription(string subscriptionId);

        bool HasSubscribers(ResourceLocation resourceLocation);

        /// <summary>Sends a request of this process; the response handler gets the answer.</summary>
        void DispatchRequest(Request request, ResponseHandler responseHandler);

        void DispatchRequest<T>(Request request, CollectionResponseHandler<T> responseHandler);

        void DispatchRequest<T>(Request<T> request, ResponseHandler<T> responseHandler);

        /// <summary>Routes a request that came from another endpoint, past the proxy.</summary>
        void HandleRequest(Request request, ResponseHandler responseHandler);

        void HandleRequest<T>(Request request, ResponseHandler<T> responseHandler);

        /// <summary>Hands a response to the handler of its request (matched by id).</summary>
        void HandleResponse(Response response);

        void DispatchNotification(Notification notification);
    }

    /// <summary>What the broker does with a request for which no resource is registered.</summary>
    public interface IResourceNotFoundBehaviour
    {
        void HandleRequest(Request request, ResponseHandler responseHandler);

        void OnResourceRegistered(ResourceLocation resourceLocation);
    }

    /// <summary>Sits between DispatchRequest and the resources; a cache can answer here.</summary>
    public interface IProxy
    {
        void DispatchRequest(Request request, ResponseHandler responseHandler, System.Action<Request, ResponseHandler> forward);
    }

    /// <summary>Forwards every request unchanged.</summary>
    public class TransparentProxy : IProxy
    {
        public void DispatchRequest(Request request, ResponseHandler responseHandler, System.Action<Request, ResponseHandler> forward)
        {
            forward(request, responseHandler);
        }
    }
}
