/*
 * Sends previously stored, still untracked events by handing the work to the event processor after
 * a disposal check.
 */
using System.Collections.Generic;
using Dalrotia.Common.Mixpanel.Helper;
using Dalrotia.Common.Mixpanel.Processing;

namespace Dalrotia.Common.Mixpanel
{
    internal sealed class UnsentEventsTracker : MixpanelEventTrackerBase, IUnsentEventsTracker
    {
        public UnsentEventsTracker(IMixpanelEventSender mixpanelEventSender, IMixpanelEventProcessor mixpanelEventProcessor, IServerTimeProvider serverTimeProvider, IThread thread) : base(mixpanelEventSender, mixpanelEventProcessor, serverTimeProvider, thread)
        {
        }

        public void TrackUnsentEventsAsync()
        {
            TrackUnsentEventsAsync(null);
        }

        public void TrackUnsentEventsAsync(IDictionary<string, object> additionalProperties)
        {
            // Fails fast on a disposed tracker before the processor is reached.
            ThrowIfDisposed();

            // Covers everything the processor treats as untracked, whereas the overload that takes
            // a file limits processing to that one file.
            MixpanelEventProcessor.ProcessUntrackedAsync(additionalProperties);
        }

        public void TrackUnsentEventsAsync(string file, IDictionary<string, object> additionalProperties)
        {
            ThrowIfDisposed();

            MixpanelEventProcessor.ProcessUntrackedAsync(file, additionalProperties);

        }
    }
}
