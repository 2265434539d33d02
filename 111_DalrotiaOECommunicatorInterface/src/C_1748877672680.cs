using System;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.Communicator.Interface
{
    /// <summary>
    /// Connecting is a third state, neither connected nor disconnected.
    /// </summary>
    public enum ConnectionState
    {
        Connected,
        Disconnected,
        Connecting
    }

    public interface IBackendCommunicator : IMessageSender
    {
        void DisconnectFromBackend();
        /// <summary>
        /// Polls once per pollInterval until registration completes or pollTimeout elapses; the
        /// token identifies the anonymous registration.
        /// </summary>
        void PeriodicallyCheckAnonymousUserRegistration(string token, TimeSpan pollInterval, TimeSpan pollTimeout);
        bool CanUserAuthenticate();
        ConnectionState GetConnectionState();
    }
}
