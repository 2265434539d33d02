/*
 * Defines the command strings of communicator messages and a lazily built list that pairs some of
 * those commands with a Message type. The prefix of each string groups related commands. A request
 * command and its SUCCESS or ERROR reply differ only by a suffix.
 */
using System.Collections.Generic;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.Communicator.Interface
{
    public class CommunicatorMessages
    {
        /// <summary>
        /// None of the three connection-state strings has an entry in MessageDescriptors.
        /// </summary>
        public const string CommunicatorConnectionStateChanged = "COMMUNICATOR.CONNECTIONSTATE_CHANGED";
        public const string CommunicatorConnectionState = "COMMUNICATOR.CONNECTIONSTATE";
        public const string CommunicatorConnectionStateSuccess = "COMMUNICATOR.CONNECTIONSTATE.SUCCESS";

        public const string CanUserAuthenticateStateChanged = "COMMUNICATOR.CANUSERCONNECT_CHANGED";
        public const string CanUserAuthenticate = "COMMUNICATOR.CANUSERAUTHENTICATE";
        public const string CanUserAuthenticateSuccess = "COMMUNICATOR.CANUSERAUTHENTICATE.SUCCESS";

        public const string BackendSendMessageError = "BACKEND.SEND_MESSAGE.ERROR";

        public const string ServerAuthNeeded = "SERVER.AUTH_NEEDED";

        /// <summary>
        /// Request, success and error share the BACKENDCONNECTION.EXECUTE_REQUEST prefix. The
        /// request type nests a Message inside a Message of JsonObject, while the success reply is
        /// a single Message of JsonObject.
        /// </summary>
        public const string BackendconnectionExecuteRequest = "BACKENDCONNECTION.EXECUTE_REQUEST";
        public const string BackendconnectionExecuteRequestSuccess = "BACKENDCONNECTION.EXECUTE_REQUEST.SUCCESS";
        public const string BackendconnectionExecuteRequestError = "BACKENDCONNECTION.EXECUTE_REQUEST.ERROR";

        private static List<MessageDescriptor> messageDescriptors;
        public static List<MessageDescriptor> MessageDescriptors
        {
            get
            {
                // Built on first access and cached in messageDescriptors, so every later read
                // returns the same list instance. Seven commands are listed. CanUserAuthenticate
                // and the connection-state strings are absent, and ServerAuthNeeded is paired with
                // a null type.
                return messageDescriptors ??(messageDescriptors = new List<MessageDescriptor>()
                {
                    new MessageDescriptor(ServerAuthNeeded, null),
                    new MessageDescriptor(BackendconnectionExecuteRequest, typeof(Message<Message<ServiceStack.Text.JsonObject>>)),
                    new MessageDescriptor(BackendconnectionExecuteRequestSuccess, typeof(Message<ServiceStack.Text.JsonObject>)),
                    new MessageDescriptor(BackendconnectionExecuteRequestError, typeof(Message<BackendConnectionErrorMessagePayload>)),
                    new MessageDescriptor(BackendSendMessageError, typeof (Message<SendBackendErrorMessage>)),
                    new MessageDescriptor(CanUserAuthenticateStateChanged, typeof (Message<CanUserAuthenticateChangedEventArgs>)),
                    new MessageDescriptor(CanUserAuthenticateSuccess, typeof(Message<CanUserAuthenticateChangedEventArgs>)),

                });
            }
        }
    }
}
