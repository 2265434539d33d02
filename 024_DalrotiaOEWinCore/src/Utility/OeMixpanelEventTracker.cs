// The OE programs' Mixpanel tracker (first commit lacks the class and the Dalrotia.Mixpanel
// interface its callers take); it hands the events to MixpanelEventTracker, which queues them while offline.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Dalrotia.Mixpanel
{
    /// <summary>
    /// The contract callers use; property values are objects that are turned into text before
    /// sending.
    /// </summary>
    public interface IEventTracker
    {
        void TrackEventAsync(string eventName, Dictionary<string, object> additionalEventProperties = null);

        void TrackEventDeferredAsync(string eventName, int defereTimeSpan, Dictionary<string, object> additionalEventProperties = null);
    }
}

namespace Dalrotia.OE.WinCore.Utility
{
    public partial class OeMixpanelEventTracker : Dalrotia.Mixpanel.IEventTracker
    {
        /// <summary>
        /// Created lazily by Instance.
        /// </summary>
        private static OeMixpanelEventTracker instance;
        /// <summary>
        /// Receives string-valued properties, as produced by ToStrings.
        /// </summary>
        private readonly IEventTracker tracker;

        public OeMixpanelEventTracker(IEventTracker tracker)
        {
            this.tracker = tracker;
        }

        /// <summary>
        /// Wraps MixpanelEventTracker.Instance on first read.
        /// </summary>
        public static OeMixpanelEventTracker Instance => instance ?? (instance = new OeMixpanelEventTracker(MixpanelEventTracker.Instance));

        /// <summary>Properties added to every event this tracker sends (the tray keeps the experiment id and group here).</summary>
        public IEnumerable<KeyValuePair<string, object>> CommonProperties { get; } = new Dictionary<string, object>();

        public static bool EventTrackerEnabled
        {
            // False when the wrapped tracker is not a MixpanelEventTracker, and in that case the
            // setter does nothing.
            get { return (Instance.tracker as MixpanelEventTracker)?.EventTrackerEnabled ?? false; }
            set
            {
                if (Instance.tracker is MixpanelEventTracker tracker)
                    tracker.EventTrackerEnabled = value;
            }
        }

        public void TrackEventAsync(string eventName, Dictionary<string, object> additionalEventProperties = null)
        {
            tracker.TrackEventAsync(eventName, ToStrings(additionalEventProperties));
        }

        public void TrackEventDeferredAsync(string eventName, int defereTimeSpan, Dictionary<string, object> additionalEventProperties = null)
        {
            tracker.TrackEventDeferredAsync(eventName, defereTimeSpan, ToStrings(additionalEventProperties));
        }

        private Dictionary<string, string> ToStrings(Dictionary<string, object> properties)
        {
            // Common properties come first, then the per-call ones.
            var all = CommonProperties.Concat(properties ?? Enumerable.Empty<KeyValuePair<string, object>>()).ToList();
            // For a repeated key the last entry wins, so a per-call value overrides a common one:
            // common "group"="A" and call "group"="B" give "B". The invariant culture makes 1.5
            // become "1.5", a null value becomes an empty string, and when there are no properties
            // at all, null is passed on.
            return all.Count == 0 ? null : all.GroupBy(p => p.Key).ToDictionary(g => g.Key, g => System.Convert.ToString(g.Last().Value, CultureInfo.InvariantCulture));
        }
    }
}
