using System;

namespace Dalrotia.OE.MiniGui
{
    /// <summary>
    /// This class represents a notification which is put into the NotificationMessage queue
    /// </summary>
    public class NotificationMessage
    {
        /// <summary>
        /// HTML of the notice to show.
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// "center" or empty; only "center" survives a full-screen wait.
        /// </summary>
        public string Display { get; set; }
        public TimeSpan DisplayDuration { get; set; }
        public TimeSpan DisplayDelay { get; set; }
    }
}
