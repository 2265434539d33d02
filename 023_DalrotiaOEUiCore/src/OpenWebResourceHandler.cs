/*
 * Answers requests from the message broker to open a web resource. Construction registers the
 * message type with the serializer and subscribes to the open-resource message name, so an
 * instance must exist before such messages arrive. Each request is mapped to connect-web
 * parameters and opened through the accessor chosen by its section. It is then answered on the
 * requesting session with a success or error response tied to the request id.
 */
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.UiCore
{
    public class OpenWebResourceHandler
    {
        private readonly IMessageBroker messageBroker;
        private readonly IConnectWebAccessorFactory connectWebAccessorFactory;

        public OpenWebResourceHandler(IMessageBroker messageBroker, IConnectWebAccessorFactory connectWebAccessorFactory)
        {
            this.messageBroker = messageBroker;
            this.connectWebAccessorFactory = connectWebAccessorFactory;
            MessageSerializer.RegisterMessage(ServiceRequestMessages.OpenWebResourceDescriptor);
            RegisterMessageHandler();
        }

        private void RegisterMessageHandler()
        {
            // The acl argument is ignored; only the message and its session are used.
            messageBroker.RegisterMessageHandler((msg, session, acl) => HandleOpenWebResource(msg, session), "SVC.EXTERNAL.OPENWEBRESOURCE");
        }

        private void HandleOpenWebResource(Message msg, Session session)
        {
            var openWebResourceMessage = msg as Message<OpenWebResourcePayload>;
            // Messages of another payload type, or with no parameters, are dropped without any
            // response.
            if (openWebResourceMessage?.Parameters != null)
            {
                var connectWebParam = new ConnectWebParameters()
                {
                    Section = openWebResourceMessage.Parameters.Section,
                    Service = openWebResourceMessage.Parameters.ServiceId,
                };
                connectWebAccessorFactory.GetAccessor(connectWebParam.Section).Open(connectWebParam, (uriResult, statusCode) =>
                {
                    // Any result other than Success produces the error response, whatever the
                    // status code.
                    var responseMsg = (uriResult == ConnectWebOpenResult.Success)
                        ? Message.CreateResponse(msg.Id, "SVC.EXTERNAL.OPENWEBRESOURCE.SUCCESS")
                        : Message.CreateResponse(msg.Id, "SVC.EXTERNAL.OPENWEBRESOURCE.ERROR");
                    messageBroker.DispatchResponseAsync(responseMsg, session);
                });
            }
        }
    }
}
