/*
 * Contract for a startable and stoppable source of DeviceEventCreated events.
 */
using System;

namespace Dalrotia.OE.ServiceHost
{
    public interface IDeviceEventProducer
    {
        event EventHandler<DeviceEventCreatedEventArgs> DeviceEventCreated;

        void Start();

        void Stop();
    }
}
