// The members of the communicator client proxy that the MiniGui (020) calls and the first commit's interface lacks.
using System;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.Communicator.Interface
{
    public partial interface ICommunicatorClientProxy
    {
        /// <summary>Raised when the connection to the service host's communicator is made.</summary>
        event EventHandler<EventArgs> ConnectedToCommunicator;

        bool IsConnectedToCommunicator { get; }

        /// <summary>Sends a message to the service host; the reply, if any, goes to the handler.</summary>
        void DispatchMessage(Message message, IMessageHandler responseMessageHandler);

        /// <summary>Whether the user of this session is registered and can log in to the backend.</summary>
        bool CanUserAuthenticate();

        SendMessageResult SendMessageWithAuthentication(Message message, IMessageHandler responseMessageHandler);

        SendMessageResult SendMessageWithoutAuthentication(Message message, IMessageHandler responseMessageHandler);

        /// <summary>Watches, every pollInterval until pollTimeout, whether the anonymous user of the token has registered.</summary>
        void PeriodicallyCheckAnonymousUserRegistration(string token, TimeSpan pollInterval, TimeSpan pollTimeout);
    }
}
