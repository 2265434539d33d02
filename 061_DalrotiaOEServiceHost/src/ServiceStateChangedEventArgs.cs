/*
 * Event data pairing a service identifier with its new StatusData; both values are set once in the
 * constructor and read-only afterwards.
 */
namespace Dalrotia.OE.ServiceHost
{
    using System;

    using Dalrotia.OE.WinCore.Interface;

    public class ServiceStateChangedEventArgs : EventArgs
    {
        public ServiceStateChangedEventArgs(string serviceIdentifier, StatusData state)
        {
            this.ServiceIdentifier = serviceIdentifier;
            this.State = state;
        }

        public string ServiceIdentifier { get; private set; }

        public StatusData State { get; private set; }
    }
}
