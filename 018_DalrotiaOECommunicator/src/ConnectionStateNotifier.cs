/*
 * Reports two facts to message broker clients: whether the user can authenticate, meaning the
 * OAuth validator does not report an anonymous user, and whether the secure connection is open.
 * The constructor subscribes to the connection's Opened and Closed events and to the validator's
 * AuthenticationChanged event, and each of these pushes a fresh notification to the active
 * session. It also registers two query commands, which HandleMessage answers with a response to
 * the session that asked. Both paths compute the state at the moment of sending, so nothing is
 * cached between calls.
 */
using System;
using System.ComponentModel.Composition;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.Communicator
{
    [Export(typeof(IConnectionStateNotifier))]
    public class ConnectionStateNotifier : IConnectionStateNotifier, IMessageHandler
    {
        private readonly IMessageBroker messageBroker;
        private readonly ISessionManager sessionManager;
        private readonly IAcpOauthValidator acpOauthValidator;
        private readonly ISecureConnection secureConnection;

        [ImportingConstructor]
        public ConnectionStateNotifier(IMessageBroker messageBroker, ISessionManager sessionManager, IAcpOauthValidator acpOauthValidator, ISecureConnection secureConnection)
        {
            this.messageBroker = messageBroker;
            this.sessionManager = sessionManager;
            this.acpOauthValidator = acpOauthValidator;
            this.secureConnection = secureConnection;

            this.secureConnection.Opened += this.OnSecureConnectionOpened;
            this.secureConnection.Closed += this.OnSecureConnectionClosed;

            this.acpOauthValidator.AuthenticationChanged += this.OnAuthenticationChanged;

            // Registration passes this instance itself, so the broker routes both commands to
            // HandleMessage, which tells them apart by the command string.
            this.messageBroker.RegisterMessageHandler(this, "COMMUNICATOR.CANUSERAUTHENTICATE");
            this.messageBroker.RegisterMessageHandler(this, "COMMUNICATOR.CONNECTIONSTATE");
        }

        public void HandleMessage(string command, string message, Session session, MessageAcl messageAcl)
        {
            var msg = MessageSerializer.DeSerializeMessage(command, message);

            // A message that cannot be deserialized is dropped, so the caller gets no reply to it.
            if (msg == null)
            {
                return;
            }

            if (command == "COMMUNICATOR.CANUSERAUTHENTICATE")
            {
                var payload = new CanUserAuthenticateChangedEventArgs(this.CanAuthenticate());

                // The response reuses the request's Id so the caller can match it to its query.
                var response = Message.CreateResponse<CanUserAuthenticateChangedEventArgs>(msg.Id, "COMMUNICATOR.CANUSERAUTHENTICATE.SUCCESS", payload);

               this.messageBroker.DispatchResponseAsync(response, session);

               return;
            }

            if (command == "COMMUNICATOR.CONNECTIONSTATE")
            {
                var payload = new ConnectionStateChangedPayload(this.GetCurrentConnectionState());

                var response = Message.CreateResponse<ConnectionStateChangedPayload>(msg.Id, "COMMUNICATOR.CONNECTIONSTATE.SUCCESS", payload);

                this.messageBroker.DispatchResponseAsync(response, session);
            }
        }

        private void OnAuthenticationChanged(object sender, AcpOAuthEventArgs e)
        {
            this.DispatchCanAuthenticateChangedNotification();
        }

        private bool CanAuthenticate()
        {
            // This is true exactly when the validator does not report an anonymous user, so a
            // change in authentication flips the value sent in both responses and notifications.
            return !this.acpOauthValidator.IsAnonymous();
        }

        private ConnectionState GetCurrentConnectionState()
        {
            // There are only two states, so a connection that is not open reports Disconnected
            // whatever the reason.
            if (!this.secureConnection.IsOpen())
            {
                return ConnectionState.Disconnected;
            }

            return ConnectionState.Connected;
        }

        private void OnSecureConnectionOpened(object sender, EventArgs eventArgs)
        {
            this.DispatchConnectionStateChangedNotification();
        }

        private void OnSecureConnectionClosed(object sender, EventArgs eventArgs)
        {
            this.DispatchConnectionStateChangedNotification();
        }

        private void DispatchConnectionStateChangedNotification()
        {
            var payload = new ConnectionStateChangedPayload(this.GetCurrentConnectionState());

            var notification = Message.CreateNotification<ConnectionStateChangedPayload>("COMMUNICATOR.CONNECTIONSTATE_CHANGED", payload);

            // Notifications go to the session that is active at send time, unlike query responses,
            // which go to the session that asked.
            this.messageBroker.DispatchNotificationAsync(notification, this.sessionManager.GetActiveSession());
        }

        private void DispatchCanAuthenticateChangedNotification()
        {
            var payload = new CanUserAuthenticateChangedEventArgs(this.CanAuthenticate());

            var notification = Message.CreateNotification<CanUserAuthenticateChangedEventArgs>("COMMUNICATOR.CANUSERCONNECT_CHANGED", payload);

            this.messageBroker.DispatchNotificationAsync(notification, this.sessionManager.GetActiveSession());
        }
    }
}
