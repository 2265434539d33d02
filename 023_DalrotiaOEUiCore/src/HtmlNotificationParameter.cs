/*
 * Holds the settings for one HTML notification: its markup, display mode, timing, priority and the
 * identifiers used to track it.
 */
using System;

namespace Dalrotia.OE.UiCore {

    public class HtmlNotificationParameter {
        public string HtmlContent { get; set; }
        public string Display { get; set; }
        public TimeSpan DisplayDuration { get; set; }
        public TimeSpan DisplayDelay { get; set; }
        public string DisplayPriority { get; set; }
        public string TrackingId { get; set; }
        public string IpmId { get; set; }
    }
}
