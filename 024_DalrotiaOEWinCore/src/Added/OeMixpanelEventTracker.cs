// Written for the build: the OE programs' Mixpanel tracker (first commit lacks the class and the Dalrotia.Mixpanel
// interface its callers take); it hands the events to MixpanelEventTracker, which queues them while offline.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Dalrotia.Mixpanel
{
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
        private static OeMixpanelEventTracker instance;
        private readonly IEventTracker tracker;

        public OeMixpanelEventTracker(IEventTracker tracker)
        {
            this.tracker = tracker;
        }

        public static OeMixpanelEventTracker Instance => instance ?? (instance = new OeMixpanelEventTracker(MixpanelEventTracker.Instance));

        public static bool EventTrackerEnabled
        {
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

        private static Dictionary<string, string> ToStrings(Dictionary<string, object> properties)
        {
            return properties?.ToDictionary(p => p.Key, p => System.Convert.ToString(p.Value, CultureInfo.InvariantCulture));
        }
    }
}
