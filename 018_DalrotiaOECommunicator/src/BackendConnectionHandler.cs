/*
 * Handles "BACKENDCONNECTION.EXECUTE_REQUEST" messages from the message broker. It takes the
 * backend request out of the message parameters, runs it through ICommunicator.ExecuteRequest, and
 * dispatches either a .SUCCESS response that wraps the backend reply or an .ERROR response that
 * carries a BackendMessageError. Responses reuse the incoming message Id so the sender can match
 * them, and they go to the given session, or to the active session when none is given. Connection
 * failures are classified by authentication lock and by the internet monitor's last known status.
 */
using System.ComponentModel.Composition;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using ServiceStack.Text;

namespace Dalrotia.OE.Communicator
{
    [Export(typeof(IBackendConnectionHandler))]
    public class BackendConnectionHandler : IMessageHandler, IBackendConnectionHandler
    {
        private readonly ICommunicator communicator;
        private readonly IMessageBroker messageBroker;
        private readonly ISessionManager sessionManager;
        private readonly IInternetConnectionMonitor internetConnectionMonitor;
        private readonly IBackendConnectionStateProvider backendConnectionStateProvider;

        [ImportingConstructor]
        public BackendConnectionHandler(ICommunicator communicator, ISessionManager sessionManager, 
            IInternetConnectionMonitor internetConnectionMonitor, IMessageBroker messageBroker, IBackendConnectionStateProvider backendConnectionStateProvider)
        {
            this.communicator = communicator;
            this.backendConnectionStateProvider = backendConnectionStateProvider;
            this.sessionManager = sessionManager;
            this.internetConnectionMonitor = internetConnectionMonitor;
            this.messageBroker = messageBroker;

            // Registration runs in the constructor, so the handler receives broker messages as
            // soon as it is composed.
            RegisterMessages();
        }

        private void RegisterMessages()
        {
            // The message descriptors are registered with MessageSerializer before the handler
            // subscribes, so the serializer has them before any command arrives.
            MessageSerializer.RegisterMessages(CommunicatorMessages.MessageDescriptors);

            messageBroker.RegisterMessageHandler(this, "BACKENDCONNECTION.EXECUTE_REQUEST");
        }

        public void HandleMessage(string command, string message, Session session, MessageAcl messageAcl)
        {
            if (command == "BACKENDCONNECTION.EXECUTE_REQUEST")
            {
                // The Id is read with a plain ServiceStack deserialization before the typed parse,
                // so even a malformed request gets an error response carrying its Id.
                string responseId = JsonSerializer.DeserializeFromString<Message>(message).Id;
                Message<JsonObject> backendRequest;
                if (TryGetBackendRequest(command, message, out backendRequest))
                {
                    ExecuteBackendRequest(responseId, backendRequest, session);
                }
                else
                {
                    DispatchErrorResponse(responseId,
                                          BackendMessageError.InvalidBackendRequest, session);
                }
            }
        }

        private void ExecuteBackendRequest(string requestId, Message<JsonObject> backendRequest, Session session)
        {

            var response = communicator.ExecuteRequest(backendRequest);
            BackendMessageError errorCode;
            if (TryGetErrorCode(response, out errorCode))
            {
                DispatchErrorResponse(requestId, errorCode, session);
            }
            else
            {
                DispatchSuccessResponse(requestId, response, session);                
            }
        }

        private void DispatchSuccessResponse(string requestId, Message response, Session session)
        {
            var executeRequestResponse = Message.CreateResponse<object>(requestId, "BACKENDCONNECTION.EXECUTE_REQUEST.SUCCESS", response);
            DispatchResponse(executeRequestResponse, session);
        }

        private void DispatchResponse(Message response, Session session)
        {
            if (session == null)
                session = sessionManager.GetActiveSession();

            // Sends to the session's user SID with MessageAcl.Msi. A null session is replaced
            // above, so session.UserSid depends on GetActiveSession returning a session.
            messageBroker.DispatchMessageAsync(response.Id, null,
                response.Command, MessageSerializer.SerializeMessage(response),
                session, session.UserSid, MessageAcl.Msi);
        }

        private void DispatchErrorResponse(string requestId, BackendMessageError errorCode, Session session)
        {
            var executeRequestResponse = Message.CreateResponse(requestId, "BACKENDCONNECTION.EXECUTE_REQUEST.ERROR",
                new BackendConnectionErrorMessagePayload() { Code = errorCode });
            DispatchResponse(executeRequestResponse, session);
        }

        /// <summary>
        /// CONN.FAILED is refined by GetConnFailedErrorCode, SERVER.INTERNAL_ERROR maps to
        /// AcpError, and SERVER.INVALID_REQUEST maps to AcpErrorServerError. Any other command
        /// counts as success, and errorCode stays None.
        /// </summary>
        private bool TryGetErrorCode(Message message, out BackendMessageError errorCode)
        {
            errorCode = BackendMessageError.None;

            if (message.Command == ConnectionMessages.CONN_FAILED)
            {
                errorCode = GetConnFailedErrorCode(message);
                return true;
            }

            if (message.Command == ConnectionMessages.SERVER_INTERNAL_ERROR)
            {
                errorCode = BackendMessageError.AcpError;
                return true;
            }

            if (message.Command == ConnectionMessages.SERVER_INVALID_REQUEST)
            {
                errorCode = BackendMessageError.AcpErrorServerError;
                return true;
            }

            return false;
        }

        /// <summary>
        /// For example, a Message&lt;AuthenticationResponse&gt; with result AuthenticationLocked
        /// gives AcpErrorUserDefined. Otherwise any status except DisconnectedFromInternet gives
        /// AmsErrorInternal, and only DisconnectedFromInternet gives AmsErrorNoNetwork.
        /// </summary>
        private BackendMessageError GetConnFailedErrorCode(Message response)
        {
            var connectionFailedResponse = response as Message<AuthenticationResponse>;
            if (connectionFailedResponse != null && connectionFailedResponse.Parameters.Result == AuthenticationResult.AuthenticationLocked)
            {
                return BackendMessageError.AcpErrorUserDefined;
            }

            if (internetConnectionMonitor.LastKnownStatus != InternetConnectionStatus.DisconnectedFromInternet)
            {
                return BackendMessageError.AmsErrorInternal;
            }
            else
            {
                return BackendMessageError.AmsErrorNoNetwork;
            }
        }

        /// <summary>
        /// Returns false when the deserialized message is not a
        /// Message&lt;Message&lt;JsonObject&gt;&gt;, in which case the as-cast yields null, or when
        /// its Parameters are null.
        /// </summary>
        private bool TryGetBackendRequest(string command, string message, out Message<JsonObject> backendMessage)
        {
            backendMessage = null;
            var messageWithParameters = MessageSerializer.DeSerializeMessage(command, message) as Message<Message<JsonObject>>;

            if (messageWithParameters == null || messageWithParameters.Parameters == null)
            {
                return false;
            }

            backendMessage = messageWithParameters.Parameters;
            return true;
        }
    }
}
