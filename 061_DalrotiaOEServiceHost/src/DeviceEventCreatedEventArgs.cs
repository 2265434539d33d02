/*
 * Carries a device event: a type fixed at construction and an optional parameter dictionary that
 * stays null until a caller sets it.
 */
using System;
using Dalrotia.OE.WinCore.Interface.AcpTypes;

namespace Dalrotia.OE.ServiceHost
{
    public class DeviceEventCreatedEventArgs : EventArgs
    {
        public DeviceEventCreatedEventArgs(string eventType)
        {
            EventType = eventType;
        }

        public string EventType { get; private set; }

        public System.Collections.Generic.Dictionary<string, string> EventParameters { get; set; }
    }
}
