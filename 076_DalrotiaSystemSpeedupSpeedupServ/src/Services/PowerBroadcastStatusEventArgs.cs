using System;
using System.ServiceProcess;

namespace Dalrotia.SystemSpeedup.SpeedupService.Services
{
    /// <summary>
    /// Custom EventArgs Class to wrap PowerBroadcastStatus.
    /// </summary>
    public class PowerBroadcastStatusEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PowerBroadcastStatusEventArgs"/> class.
        /// </summary>
        /// <param name="powerBroadcastStatus">The power broadcast status.</param>
        public PowerBroadcastStatusEventArgs(PowerBroadcastStatus powerBroadcastStatus)
        {
            // PowerBroadcastStatus is an enum value type, so each event args instance keeps its
            // own copy of the status that was reported.
            this.PowerBroadcastStatus = powerBroadcastStatus;
        }

        /// <summary>
        /// Gets the power broadcast status.
        /// </summary>
        /// <value>
        /// The power broadcast status.
        /// </value>
        public PowerBroadcastStatus PowerBroadcastStatus { get; private set; }
    }
}
