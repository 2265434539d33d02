using System;

namespace Dalrotia.OE.WinCore
{
    /// <summary>
    /// Does poll requests for a certain url. Further it creates new entries on a certain url.
    /// A new poll request is started after receiving updatedata or timeout.
    /// </summary>
    public interface IBackendRepository
    {
        /// <summary>
        /// Is Called if there was an update on the path
        /// </summary>
        event EventHandler<BackendRepositoryEventArgs> Received;

        /// <summary>
        /// Gets called when a repeat query from server is received.
        /// </summary>
        event EventHandler<EventArgs> ServerRepeatQueryReceived;

        /// <summary>
        /// Is called when timeout happens
        /// </summary>
        event EventHandler<EventArgs> Timeout;

        /// <summary>
        /// Creates an entry on the backend at a certain path using the key and value specified
        /// </summary>
        void Create<T>(string path, T payload, string token);

        /// <summary>
        /// Updates an entry on the backend at a certain path using the key and value specified
        /// </summary>
        void Update<T>(string path, T payload, string token);
    }
}
