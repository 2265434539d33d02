using System;

namespace Dalrotia.OE.Communicator.Interface
{
    /// <summary>
    /// Send returns false on exceptions instead of throwing; an error response still counts as a
    /// reply.
    /// </summary>
    public interface IPingSender
    {
        /// <summary>
        /// Synchronously pings the server for availability.
        /// </summary>
        /// <returns>
        /// <c>true</c> if successfully returned from ping request. An error response is not considered a failed ping request. 
        /// <c>false</c> otherwise or on exceptions.
        /// </returns>
        Boolean Send();

        /// <summary>
        /// Asynchronously pings the server for availability.
        /// </summary>
        void SendAsync();
    }
}
