/*
 * Defines the client's callback contract for the broker link. IAcpMessageBrokerService names it as
 * its CallbackContract, so the service can push JSON responses, notifications and requests to the
 * client during a session.
 */
using System;
using System.ServiceModel;
using Dalrotia.Acp;

namespace Dalrotia.OE.Communicator.Interface
{
    [ServiceContract]
    public interface IAcpMessageBrokerClientProxy : IDisposable
    {
        [OperationContract]
        void HandleResponse(string jsonResponse);

        [OperationContract]
        void DispatchNotification(string notification);

        [OperationContract]
        void DispatchRequest(string request);

        [OperationContract]
        string CreateSubscription(ResourceLocation resourceLocation, NotificationHandler notificationHandler);

        [OperationContract]
        bool RemoveSubscription(string subscriptionId);

        /// <summary>
        /// This method has no OperationContract, so WCF leaves it out of the contract, and only
        /// local code can call it.
        /// </summary>
        bool ConnectToService();

        [OperationContract]
        string RegisterResource(ResourceLocation resourceLocation);

        [OperationContract]
        bool UnregisterResource(string registrationId);
    }
}
