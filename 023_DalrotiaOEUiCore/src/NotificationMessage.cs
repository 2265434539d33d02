/*
 * One queued notification: its HTML, where it is shown, how long it stays, and the delay before it
 * appears.
 */
using System;

namespace Dalrotia.OE.UiCore
{
    public class NotificationMessage
    {
        public string Message { get; set; }

        public string Display { get; set; }

        public TimeSpan DisplayDuration { get; set; }

        public TimeSpan DisplayDelay { get; set; }
    }
}
