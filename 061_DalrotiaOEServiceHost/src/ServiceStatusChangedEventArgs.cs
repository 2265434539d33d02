/*
 * Event data pairing a service identifier with an IServiceStatus; both are fixed at construction,
 * because their setters are private.
 */
namespace Dalrotia.OE.ServiceHost
{
    using System;

    using Dalrotia.OE.WinCore.Interface;

    public class ServiceStatusChangedEventArgs : EventArgs
    {
        public ServiceStatusChangedEventArgs(string serviceIdentifier, IServiceStatus serviceStatus)
        {
            this.ServiceIdentifier = serviceIdentifier;
            this.ServiceStatus = serviceStatus;
        }

        public string ServiceIdentifier { get; private set; }

        public IServiceStatus ServiceStatus { get; private set; }
    }
}
