/*
 * Contract for a connection that raises events when its monitoring or state changes, and that can
 * be reopened, closed and checked.
 */
using System;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.Communicator
{
    public interface IMonitoredConnection
    {
        event EventHandler<StatusChangedEventArgs<bool>> ConnectionMonitoringChanged;
        event EventHandler<StatusChangedEventArgs<ConnectionState>> ConnectionStateChanged;
        AuthenticationResult ReopenConnection();
        void CloseConnections();
        bool IsClosed();
    }
}
