using System;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.WinCore
{
    /// <summary>
    /// Provides Backend request informations.
    /// </summary>
    public interface IBackendConnectionStateProvider
    {
        /// <summary>
        /// Raised when backend connection state changes.
        /// </summary>
        event EventHandler<StatusChangedEventArgs<ConnectionState>> ConnectionStateChanged;

        /// <summary>
        /// Gets the current backend connection state. 
        /// </summary>
        ConnectionState ConnectionState { get; }

        /// <summary>
        /// Indicates if the user can directly authenticate, or can only authenticate as authenticationpending.
        /// </summary>
        bool CanUserAuthenticate { get; }
    }
}
