using System;
using System.ServiceProcess;

namespace Dalrotia.SystemSpeedup.SpeedupService.Services
{
    /// <summary>
    /// Custom EventArgs Class to wrap SessionChangeDescription.
    /// </summary>
    public class SessionChangeEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SessionChangeEventArgs"/> class.
        /// </summary>
        /// <param name="sessionChangeDescription">The session change description.</param>
        public SessionChangeEventArgs(SessionChangeDescription sessionChangeDescription)
        {
            // Holds the SessionChangeDescription received by OnSessionChange; it carries both the
            // change type and the session identifier, and is read-only after construction.
            this.SessionChangeDescription = sessionChangeDescription;
        }

        /// <summary>
        /// Gets the session change description.
        /// </summary>
        /// <value>
        /// The session change description.
        /// </value>
        public SessionChangeDescription SessionChangeDescription { get; private set; }
    }
}
