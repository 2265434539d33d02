/*
 * Event data carrying a single PowerBroadcastStatus value, which is set once in the constructor.
 */
using System;
using System.ServiceProcess;

namespace Dalrotia.OE.ServiceHost
{
    public class PowerBroadcastStatusEventArgs : EventArgs
    {
        public PowerBroadcastStatus PowerBroadcastStatus { get; private set; }

        public PowerBroadcastStatusEventArgs(PowerBroadcastStatus powerBroadcastStatus)
        {
            PowerBroadcastStatus = powerBroadcastStatus;
        }

    }
}
