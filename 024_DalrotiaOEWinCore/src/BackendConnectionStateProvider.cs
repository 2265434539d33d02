/*
 * Tracks the backend communicator's connection state and whether the user can authenticate, fed
 * entirely by broker messages. The constructor registers for two change notifications, then
 * requests the current values with this instance as the reply handler. Both pushed changes and the
 * .SUCCESS replies therefore arrive through HandleMessage. ConnectionStateChanged fires only when
 * the reported state differs from the stored one; CanUserAuthenticate changes without any event.
 */
using System;
using System.ComponentModel.Composition;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;
using ServiceStack.Text;

namespace Dalrotia.OE.WinCore
{
    [Export(typeof (IBackendConnectionStateProvider))]
    public class BackendConnectionStateProvider : IMessageHandler, IBackendConnectionStateProvider
    {
        private readonly IMessageBroker messageBroker;

        public event EventHandler<StatusChangedEventArgs<ConnectionState>> ConnectionStateChanged;

        public ConnectionState ConnectionState { get; private set; }
        /// <summary>
        /// Stays false until a CANUSERAUTHENTICATE reply or a CANUSERCONNECT_CHANGED message
        /// arrives.
        /// </summary>
        public bool CanUserAuthenticate { get; private set; }

        [ImportingConstructor]
        public BackendConnectionStateProvider(IMessageBroker messageBroker)
        {
            this.messageBroker = messageBroker;
            // This is the starting value, so an initial reply that is also NotConnected raises no
            // ConnectionStateChanged.
            ConnectionState = ConnectionState.NotConnected;
            // Descriptors and handlers are registered before the requests are dispatched, so they
            // are in place when the replies come back to HandleMessage.
            RegisterMessages();
            RequestInitialState();
        }

        private void RegisterMessages()
        {
            MessageSerializer.RegisterMessages(CommunicatorMessages.MessageDescriptors);
            messageBroker.RegisterMessageHandler(this, "COMMUNICATOR.CONNECTIONSTATE_CHANGED");
            messageBroker.RegisterMessageHandler(this, "COMMUNICATOR.CANUSERCONNECT_CHANGED");
        }

        private void RequestInitialState()
        {
            messageBroker.DispatchRequestAsync(Message.CreateRequest("COMMUNICATOR.CANUSERAUTHENTICATE"), null, this);
            messageBroker.DispatchRequestAsync(Message.CreateRequest("COMMUNICATOR.CONNECTIONSTATE"), null, this);
        }

        public void HandleMessage(string command, string message, Session session, MessageAcl messageAcl)
        {
            if (command.Equals("COMMUNICATOR.CONNECTIONSTATE_CHANGED") || command.Equals("COMMUNICATOR.CONNECTIONSTATE.SUCCESS"))
            {
                var wrapper = JsonSerializer.DeserializeFromString<Message<ConnectionStateChangedPayload>>(message);
                if (IsConnectionStateChanged(wrapper.Parameters))
                {
                    ConnectionState = wrapper.Parameters.ConnectionState;
                    ConnectionStateChanged.SafeInvoke(this, new StatusChangedEventArgs<ConnectionState>(ConnectionState));
                }
            }
            else if (command.Equals("COMMUNICATOR.CANUSERAUTHENTICATE.SUCCESS") || command.Equals("COMMUNICATOR.CANUSERCONNECT_CHANGED"))
            {
                // If the message does not deserialize to this type, the as-cast yields null and
                // the message is ignored, leaving CanUserAuthenticate unchanged.
                var wrapper = MessageSerializer.DeSerializeMessage(command, message) as Message<CanUserAuthenticateChangedEventArgs>;
                if (wrapper != null)
                    CanUserAuthenticate = wrapper.Parameters.CanAuthenticate;
            }
        }

        private bool IsConnectionStateChanged(ConnectionStateChangedPayload connectionStateProvider)
        {
            return ConnectionState != connectionStateProvider.ConnectionState;
        }
    }
}
