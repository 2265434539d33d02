/*
 * Declares tracking of named events with extra string properties, done synchronously,
 * asynchronously, or asynchronously after a given defer span.
 */
using System.Collections.Generic;

namespace Dalrotia.OE.WinCore.Utility
{
    public interface IEventTracker
    {
        void TrackEventSync(string eventName, Dictionary<string, string> additionalEventProperties);
        void TrackEventAsync(string eventName, Dictionary<string, string> additionalEventProperties);
        void TrackEventDeferredAsync(string eventName, int defereTimeSpan, Dictionary<string, string> additionalEventProperties);
    }
}
