/*
 * Exposes an ACP message broker over WCF as one shared service object that serves concurrent
 * calls, each caller identified by its duplex callback channel. Incoming JSON requests, responses
 * and notifications are deserialized, checked for their kind and handed to the broker, and
 * responses to a caller's requests are serialized back onto that caller's channel. A caller must
 * call ConnectEndpoint first: it builds a WcfEndpoint for the channel, stores it in the endpoints
 * map and adds it to the repository. Subscription and resource calls then look that endpoint up by
 * channel and delegate to it.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ServiceModel;
using Dalrotia.Acp;
using Dalrotia.Acp.Endpoints;
using Dalrotia.Acp.Messages;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

using Message = Dalrotia.Acp.Messages.Message;
namespace Dalrotia.OE.Communicator
{
    /// <summary>
    /// Single instance with Multiple concurrency means one object handles all calls in parallel,
    /// which is why the endpoints map is locked.
    /// </summary>
    [Export(typeof(IAcpMessageBrokerService))]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, IncludeExceptionDetailInFaults = true, ConcurrencyMode = ConcurrencyMode.Multiple)]
    [WcfErrorBehavior]
    public class AcpMessageBrokerService : IAcpMessageBrokerService
    {
        readonly IAcpMessageBroker acpMessageBroker;
        readonly IEndpointRepository acpEndpointRepository;
        /// <summary>
        /// Read and written by concurrent calls under a lock on itself; the Dictionary itself gives no
        /// thread safety.
        /// </summary>
        readonly Dictionary<IAcpMessageBrokerClientProxy, WcfEndpoint> endpoints = new Dictionary<IAcpMessageBrokerClientProxy, WcfEndpoint>();
        private readonly Lazy<ILogger> logger = new Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        [ImportingConstructor]
        public AcpMessageBrokerService(IAcpMessageBroker acpMessageBroker, IEndpointRepository acpEndpointRepository)
        {
            this.acpMessageBroker = acpMessageBroker;
            this.acpEndpointRepository = acpEndpointRepository;
        }

        /// <summary>
        /// Returns the callback channel of the WCF operation now running, so it is only meaningful
        /// inside a service call; being virtual, it can be overridden to supply a channel without
        /// an operation context.
        /// </summary>
        internal virtual IAcpMessageBrokerClientProxy CurrentConnectionStateChangeClientProxy
        {
            get { return OperationContext.Current.GetCallbackChannel<IAcpMessageBrokerClientProxy>(); }
        }

        public bool IsAlive()
        {
            return true;
        }

        /// <summary>
        /// Throws KeyNotFoundException if this channel never called ConnectEndpoint.
        /// </summary>
        private WcfEndpoint GetEndpoint(IAcpMessageBrokerClientProxy clientProxy)
        {
            lock (endpoints)
            {
                return endpoints[clientProxy];
            }
        }

        public void DispatchRequest(string jsonRequest)
        {
            Message request = AcpMessageSerializer.Instance.DeserializeFromJson(jsonRequest);

            // Captured now so that the response callback, which may run after this call has
            // returned, still replies on this caller's channel.
            var clientProxy = CurrentConnectionStateChangeClientProxy;

            if (request.IsRequest())
            {
                acpMessageBroker.DispatchRequest(new Request(request), response => ResponseReceiver(response, clientProxy));
            }
            else
            {
                // A message of the wrong kind is only logged and dropped; the caller gets no error
                // back.
                logger.Value.Error("Expected a reqeust, but it's not. {0}", jsonRequest);
            }
        }

        /// <summary>
        /// Answers from clients to requests the broker sent them arrive here and go back to the
        /// broker to be matched.
        /// </summary>
        public void HandleResponse(string jsonResponse)
        {
            Message result = AcpMessageSerializer.Instance.DeserializeFromJson(jsonResponse);
            if (result.IsResponse())
            {
                acpMessageBroker.HandleResponse(new Response(result));
            }
            else
            {
                logger.Value.Error("Expected a response, but it's not. {0}", jsonResponse);
            }
        }

        public void DispatchNotification(string jsonNotification)
        {
            Message notification = AcpMessageSerializer.Instance.DeserializeFromJson(jsonNotification);
            if (notification.IsNotification())
            {
                acpMessageBroker.DispatchNotification(new Notification(notification));
            }
            else
            {
                logger.Value.Error("Expected a notification, but it's not. {0}", jsonNotification);
            }
        }

        /// <summary>
        /// Serializes the broker's response to JSON and pushes it to the channel captured when the
        /// request arrived.
        /// </summary>
        public void ResponseReceiver(Response response, IAcpMessageBrokerClientProxy context)
        {
            string jsonString = AcpMessageSerializer.Instance.SerializeToJson(response);
            context.HandleResponse(jsonString);
        }

        public string CreateSubscription(ResourceLocation resourceLocation)
        {
            IAcpMessageBrokerClientProxy clientProxy = CurrentConnectionStateChangeClientProxy;
            return GetEndpoint(clientProxy).CreateSubscription(resourceLocation);
        }

        public bool RemoveSubscription(string subscriptionId)
        {
            IAcpMessageBrokerClientProxy clientProxy = CurrentConnectionStateChangeClientProxy;
            return GetEndpoint(clientProxy).RemoveSubscription(subscriptionId);
        }

        public string RegisterResource(ResourceLocation resourceLocation)
        {
            IAcpMessageBrokerClientProxy clientProxy = CurrentConnectionStateChangeClientProxy;
            return GetEndpoint(clientProxy).RegisterResource(resourceLocation);
        }

        public bool UnregisterResource(string registrationId)
        {
            IAcpMessageBrokerClientProxy clientProxy = CurrentConnectionStateChangeClientProxy;
            return GetEndpoint(clientProxy).UnregisterResource(registrationId);
        }

        /// <summary>
        /// The endpoint is built outside the lock; a second call from the same channel replaces the
        /// stored entry, while the repository receives each new endpoint.
        /// </summary>
        public void ConnectEndpoint(string host)
        {
            IAcpMessageBrokerClientProxy clientProxy = CurrentConnectionStateChangeClientProxy;
            WcfEndpoint endpoint = new WcfEndpoint(acpMessageBroker, clientProxy, host);
            lock (endpoints)
            {
                endpoints[clientProxy] = endpoint;
            }
            acpEndpointRepository.Add(endpoint);
        }
    }
}
