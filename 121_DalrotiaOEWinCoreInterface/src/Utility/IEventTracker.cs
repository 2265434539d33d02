// The tracker interface MixpanelEventTracker implements (first commit lacks it).
using System.Collections.Generic;

namespace Dalrotia.OE.WinCore.Interface.Utility
{
    /// <summary>
    /// Callers choose synchronous, asynchronous or deferred delivery on each call, and
    /// EventTrackerEnabled has a setter, so it can be switched at run time.
    /// </summary>
    public interface IEventTracker
    {
        bool EventTrackerEnabled { get; set; }

        void TrackEventSync(string eventName, Dictionary<string, string> additionalEventProperties);

        void TrackEventAsync(string eventName, Dictionary<string, string> additionalEventProperties);

        /// <summary>
        /// Only this Track method lets callers omit additionalEventProperties, which then defaults
        /// to null; the other two always take it as an argument.
        /// </summary>
        void TrackEventDeferredAsync(string eventName, int defereTimeSpan, Dictionary<string, string> additionalEventProperties = null);

        void UpdateProfile();
    }
}
