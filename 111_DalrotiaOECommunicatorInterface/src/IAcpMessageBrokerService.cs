/*
 * Defines the broker service contract that clients call over WCF. SessionMode.Required gives each
 * client a session, and the service calls back through IAcpMessageBrokerClientProxy over that
 * session. Requests, responses and notifications travel as JSON strings. CreateSubscription and
 * RegisterResource return string ids, and the remove and unregister operations take those ids
 * back.
 */
using System.ServiceModel;
using Dalrotia.Acp;

namespace Dalrotia.OE.Communicator.Interface
{
    [ServiceContract(CallbackContract = typeof (IAcpMessageBrokerClientProxy),
        SessionMode = SessionMode.Required)]
    public interface IAcpMessageBrokerService
    {
        [OperationContract]
        bool IsAlive();

        [OperationContract]
        void DispatchRequest(string jsonRequest);

        [OperationContract]
        void HandleResponse(string jsonResponse);

        [OperationContract]
        void DispatchNotification(string jsonNotification);

        [OperationContract]
        string CreateSubscription(ResourceLocation resourceLocation);

        [OperationContract]
        bool RemoveSubscription(string registrationId);

        [OperationContract]
        string RegisterResource(ResourceLocation resourceLocation);

        [OperationContract]
        bool UnregisterResource(string subscriptionId);

        [OperationContract]
        void ConnectEndpoint(string host);
    }
}
