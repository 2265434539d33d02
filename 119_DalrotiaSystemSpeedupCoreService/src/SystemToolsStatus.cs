/*
 * Two data classes: a status with text, a time and whether to show that time, and event arguments
 * carrying a session id.
 */
using Dalrotia.SystemSpeedup.Core.Common.Library;
using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public class AcpStatusText
    {
        public string Status { get; set; }
        public string StatusText { get; set; }
        public bool ShowTimestamp { get; set; }
        public DateTime Time { get; set; }
    }

    public class BootTimeSystemIsReadyEventArgs : EventArgs
    {
        public int SessionId { get; set; }
    }
}
