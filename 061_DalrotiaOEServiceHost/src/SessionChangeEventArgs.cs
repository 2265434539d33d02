/*
 * Event arguments that carry one Windows service session change description, readable but fixed
 * after construction.
 */
using System;
using System.ServiceProcess;

namespace Dalrotia.OE.ServiceHost
{
    public class SessionChangeEventArgs : EventArgs
    {
        public SessionChangeEventArgs(SessionChangeDescription sessionChangeDescription)
        {
            SessionChangeDescription = sessionChangeDescription;
        }

        public SessionChangeDescription SessionChangeDescription { get; private set; }
    }
}
