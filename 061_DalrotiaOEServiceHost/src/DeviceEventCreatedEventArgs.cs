using System;
using Dalrotia.OE.WinCore.Interface.AcpTypes;

namespace Dalrotia.OE.ServiceHost
{
    /// <summary>
    /// Carries the type of device event that was produced.
    /// </summary>
    public class DeviceEventCreatedEventArgs : EventArgs
    {
        public DeviceEventCreatedEventArgs(DeviceEvent.EventType eventType)
        {
            EventType = eventType;
        }

        public DeviceEvent.EventType EventType { get; private set; }
    }
}
