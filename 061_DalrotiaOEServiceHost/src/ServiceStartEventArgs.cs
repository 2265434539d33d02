/*
 * Event data carrying the argument array passed when the service starts.
 */
namespace Dalrotia.OE.ServiceHost
{
    using System;

    public class ServiceStartEventArgs : EventArgs
    {
        public ServiceStartEventArgs(string[] args)
        {
            this.Args = args;
        }

        public string[] Args { get; private set; }
    }
}
