/*
 * Represents one connected WCF client to the broker: resources it registers have their requests
 * forwarded to its callback channel as JSON, and its subscriptions forward notifications the same
 * way. It records every registration and subscription id it obtains so that Close can unregister
 * and remove them from the broker. Each id list is guarded by a lock on itself because calls may
 * arrive concurrently.
 */
using System.Collections.Generic;
using Dalrotia.Acp;
using Dalrotia.Acp.Endpoints;
using Dalrotia.Acp.Messages;
using Dalrotia.OE.Communicator.Interface;

namespace Dalrotia.OE.Communicator
{
    public class WcfEndpoint : IEndpoint
    {
        private readonly IAcpMessageBroker acpMessageBroker;
        private readonly IAcpMessageBrokerClientProxy clientChannel;

        private readonly List<string> registrationIds = new List<string>();
        private readonly List<string> subscriptionIds = new List<string>();

        public WcfEndpoint(IAcpMessageBroker acpMessageBroker, IAcpMessageBrokerClientProxy clientChannel, string remoteHost)
        {
            this.acpMessageBroker = acpMessageBroker;
            this.clientChannel = clientChannel;
            RemoteHost = remoteHost;
        }

        public string RemoteHost { get; private set; }

        /// <summary>
        /// Asks the broker to drop each recorded id, ignoring the results; the lists themselves are
        /// left unchanged.
        /// </summary>
        public void Close()
        {
            lock (registrationIds)
            {
                registrationIds.ForEach(id => acpMessageBroker.UnregisterResource(id));
            }
            lock (subscriptionIds)
            {
                subscriptionIds.ForEach(id => acpMessageBroker.RemoveSubscription(id));
            }
        }

        /// <summary>
        /// The broker call runs outside the lock, and the id is recorded only after it returns;
        /// SendRequest becomes the handler for requests to this resource.
        /// </summary>
        public string RegisterResource(ResourceLocation resourceLocation)
        {
            string result = acpMessageBroker.RegisterResource(resourceLocation, SendRequest);
            lock (registrationIds)
            {
                registrationIds.Add(result);
            }
            return result;
        }

        /// <summary>
        /// The local id is removed only when the broker reports success, so a failed unregister
        /// keeps it for Close.
        /// </summary>
        public bool UnregisterResource(string registrationId)
        {
            bool result = acpMessageBroker.UnregisterResource(registrationId);
            if (result)
            {
                lock (registrationIds)
                {
                    registrationIds.Remove(registrationId);
                }
            }
            return result;
        }

        public string CreateSubscription(ResourceLocation resourceLocation)
        {
            // Each notification for this subscription is serialized to JSON and pushed to the
            // client's callback channel.
            string result = acpMessageBroker.CreateSubscription(resourceLocation, notification => clientChannel.DispatchNotification(AcpMessageSerializer.Instance.SerializeToJson(notification)));
            
            lock (subscriptionIds)
            {
                subscriptionIds.Add(result);
            }
            return result;
        }

        public bool RemoveSubscription(string subscriptionId)
        {
            bool result = acpMessageBroker.RemoveSubscription(subscriptionId);
            if (result)
            {
                lock (subscriptionIds)
                {
                    subscriptionIds.Remove(subscriptionId);
                }
            }
            return result;
        }

        /// <summary>
        /// Invoked by the broker for requests addressed to a resource this endpoint registered.
        /// </summary>
        void SendRequest(Request request)
        {
            clientChannel.DispatchRequest(AcpMessageSerializer.Instance.SerializeToJson(request));
        }
    }
}
