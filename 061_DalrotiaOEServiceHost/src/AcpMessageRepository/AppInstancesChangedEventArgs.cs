/*
 * Event arguments that carry a single prototype string, set at construction and read-only
 * afterwards.
 */
using System;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    public class AppInstancesChangedEventArgs : EventArgs
    {
        public AppInstancesChangedEventArgs(string prototype)
        {
            Prototype = prototype;
        }

        public string Prototype { get; private set; }
    }
}
