using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Dalrotia.Acp.Messages;
using Dalrotia.Acp.Messages.JsonApi;

namespace Dalrotia.Acp.Endpoints
{
    public interface IRemoteMessageProcessor
    {
        void Initialize(string remoteHost, IMessageSender sender);

        void ProcessMessage(Message message, IMessageSender sender);

        /// <summary>As above, for a peer that answers only through a response handler (an adapter's Send).</summary>
        void ProcessMessage(Message message, ResponseHandler sendResponse);
    }
}

namespace Dalrotia.Acp.Endpoints.NamedPipe
{
    public interface IRemoteResourceRegistrator
    {
        List<string> RegisterRemoteResources(IEnumerable<ResourceLocation> resourceLocations, IMessageSender sender);
    }

    /// <summary>Registers a peer's resources with the local broker so that their requests are sent to the peer.</summary>
    public class RemoteResourceRegistrator : IRemoteResourceRegistrator
    {
        private readonly IAcpMessageBroker messageBroker;

        public RemoteResourceRegistrator(IAcpMessageBroker messageBroker)
        {
            this.messageBroker = messageBroker;
        }

        /// <summary>Locations of this broker's own host (a peer's copy of them) are skipped.</summary>
        public List<string> RegisterRemoteResources(IEnumerable<ResourceLocation> resourceLocations, IMessageSender sender)
        {
            var remote = resourceLocations.Where(l => l != null && l.IsValid() && !string.Equals(l.Host, messageBroker.HostName, StringComparison.OrdinalIgnoreCase));
            return messageBroker.RegisterResource(remote, sender.Send);
        }
    }

    /// <summary>
    /// Hands what a peer sends to the local broker: its requests are answered back to it, its
    /// responses reach the waiting handler, its notifications go to local subscribers. Initialize
    /// passes this host's notifications to the peer and registers the peer's resources.
    /// </summary>
    public class RemoteMessageProcessor : IRemoteMessageProcessor
    {
        private readonly IAcpMessageBroker messageBroker;
        private readonly IRemoteResourceRegistrator remoteResourceRegistrator;
        private readonly string hostName;
        private readonly Dictionary<string, ResponseHandler> ownRequests = new Dictionary<string, ResponseHandler>();

        public RemoteMessageProcessor(IAcpMessageBroker messageBroker, IRemoteResourceRegistrator remoteResourceRegistrator, string hostName)
        {
            this.messageBroker = messageBroker;
            this.remoteResourceRegistrator = remoteResourceRegistrator;
            this.hostName = hostName;
        }

        public void Initialize(string remoteHost, IMessageSender sender)
        {
            var subscription = messageBroker.CreateSubscription(new ResourceLocation(hostName, "/"), sender.Send);
            var endpoint = sender as NamedPipeEndpoint;
            endpoint?.OnClose(() => messageBroker.RemoveSubscription(subscription));

            var request = Request.Create("GET", remoteHost, "/resources");
            lock (ownRequests)
            {
                ownRequests[request.Id] = response =>
                {
                    var locations = CollectionResponse<ResourceLocation>.ConvertFrom(response).Payload?.Data?.Select(r => r.Attributes) ?? Enumerable.Empty<ResourceLocation>();
                    var ids = remoteResourceRegistrator.RegisterRemoteResources(locations, sender);
                    endpoint?.OnClose(() => ids.ForEach(id => messageBroker.UnregisterResource(id)));
                };
            }

            sender.Send(request);
        }

        public void ProcessMessage(Message message, IMessageSender sender)
        {
            ProcessMessage(message, sender.Send);
        }

        public void ProcessMessage(Message message, ResponseHandler sendResponse)
        {
            if (message == null)
            {
                return;
            }

            if (message.IsRequest())
            {
                messageBroker.HandleRequest(new Request(message), sendResponse);
            }
            else if (message.IsResponse())
            {
                ResponseHandler own;
                lock (ownRequests)
                {
                    if (ownRequests.TryGetValue(message.Id, out own)) ownRequests.Remove(message.Id);
                }

                if (own != null) own(new Response(message));
                else messageBroker.HandleResponse(new Response(message));
            }
            else if (message.IsNotification() && !string.Equals(message.Sender, hostName, StringComparison.OrdinalIgnoreCase))
            {
                messageBroker.DispatchNotification(new Notification(message));
            }
        }
    }

    /// <summary>Builds and reads the first message of a link: the peer's host and the pipe to answer on.</summary>
    public class HandshakeProcessor
    {
        public const string EndpointsPath = "/endpoints";

        public Request<HandshakeRequestData> CreateHandshakeRequest(string remoteHost, string ownHost, string ownPipeName)
        {
            return Request.Create(Method.POST, remoteHost, EndpointsPath, new Resource<HandshakeRequestData>
            {
                Type = "endpoints",
                Attributes = new HandshakeRequestData { Host = ownHost, NamedPipeName = ownPipeName }
            });
        }

        /// <summary>Null when the message is not a handshake.</summary>
        public HandshakeRequestData ReadHandshakeRequest(Message message)
        {
            if (message == null || !message.IsRequest() || message.Verb != Method.POST || message.Path != EndpointsPath)
            {
                return null;
            }

            var data = new Request<HandshakeRequestData>(message).PayloadDataAttributes;
            return string.IsNullOrEmpty(data?.Host) || string.IsNullOrEmpty(data.NamedPipeName) ? null : data;
        }

        public Response CreateHandshakeResponse(string requestId, string endpointId)
        {
            return Response.Create<string>(requestId, HttpStatusCode.Created, null, endpointId, "endpoints");
        }
    }
}

namespace Dalrotia.Acp.Endpoints.NamedPipe.Monitor
{
    /// <summary>Passed to the adapter by callers that watch the peer's pipe; the adapter reconnects on request only.</summary>
    public class NamedPipeAvailabilityMonitorFactory
    {
    }
}
