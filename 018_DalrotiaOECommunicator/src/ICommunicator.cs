using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore.Interface;
using System;

namespace Dalrotia.OE.Communicator
{
    public interface ICommunicator
    { 
        event EventHandler<StatusChangedEventArgs<ConnectionState>> ConnectionStateChanged;

        IAuthenticator Authenticator { get; }

        /// <summary>
        /// withAuthentication defaults to true, so requests are authenticated unless the caller
        /// opts out.
        /// </summary>
        Message ExecuteRequest( Message msg, bool withAuthentication = true );
        void SendMessage( Message msg, bool withAuthentication = true );
        void SendMessage( string serializedMessage, bool withAuthentication = true );

        /// <summary>
        /// Connecting and disconnecting report their outcome through ConnectionStateChanged, not a
        /// return value.
        /// </summary>
        void TryToConnectToBackend();
        void DisconnectFromBackend();

        /// <summary>
        /// Dispatches a message to the handlers registered for the specified command.
        /// </summary>
        /// <param name="command">Server command sent as a message.</param>
        /// <param name="jsonMessage">JSON containing message.</param>
        void DispatchMessage( string command, string jsonMessage, string userSid = null );

        /// <summary>
        /// Gets the state of the connection with the backend.
        /// </summary>
        ConnectionState GetConnectionState();

        /// <summary>
        /// Registers a new device on the backend using the specified login data.
        /// </summary>
        /// <param name="email">Account email.</param>
        /// <param name="password">Account password.</param>
        AuthenticationResult RegisterDevice( string email, string password );

        /// <summary>
        /// Registers a new user account on the backend using the specified login data.
        /// </summary>
        /// <param name="email">Account email.</param>
        /// <param name="password">Account password.</param>
        /// <param name="userName">Account user name.</param>
        AuthenticationResult RegisterUser( string email, string password, string userName );

        /// <summary>
        /// Handlers are chosen by message prefix and may be bound to a user; unregistering takes no
        /// user, so it matches on handler and prefix only.
        /// </summary>
        void RegisterMessageHandler( IMessageHandler handler, string messagePrefix, string userSid );
        void UnregisterMessageHandler( IMessageHandler handler, string messagePrefix );

        void SetUserStatus( UserStatus userStatus );
    }
}
