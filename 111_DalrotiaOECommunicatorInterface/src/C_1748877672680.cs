/*
 * Declares what a backend communicator offers beyond sending messages: disconnecting, polling
 * anonymous registration, checking whether a user can authenticate, and reporting connection
 * state.
 */
using System;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.Communicator.Interface
{
    // ConnectionState: built once, from 121 (Dalrotia.OE.WinCore.Interface.ConnectionState), which every user imports.

    public interface IBackendCommunicator : IMessageSender
    {
        void DisconnectFromBackend();
        void PeriodicallyCheckAnonymousUserRegistration(string token, TimeSpan pollInterval, TimeSpan pollTimeout);
        bool CanUserAuthenticate();
        /// <summary>
        /// ConnectionState here is the type from the imported WinCore interface namespace.
        /// </summary>
        ConnectionState GetConnectionState();
    }
}
