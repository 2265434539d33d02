/*
 * Sends a batch through the tracker and retries recoverable failures after the delay awaiter's
 * wait, for as long as tracking stays enabled and the awaiter allows.
 */
using Dalrotia.Common.Mixpanel.Delays;
using Dalrotia.Common.Mixpanel.Extensions;
using Dalrotia.Common.Mixpanel.Logging;
using Dalrotia.Common.Mixpanel.Mixpanel.NET;
using Dalrotia.Common.Mixpanel.Mixpanel.NET.Events;

namespace Dalrotia.Common.Mixpanel.Processing
{
    /// <summary>
    /// Sends while enabled; a recoverable failure is retried after the awaiter's delay until it
    /// gives up. Returns null when disabled, so the caller keeps the events.
    /// </summary>
    internal sealed class MixpanelEventSender : IMixpanelEventSender
    {
        private readonly MixpanelTracker _tracker;
        private readonly IDelayAwaiter _delayAwaiter;
        private readonly ILogger _logger;

        public MixpanelEventSender(MixpanelTracker tracker, IDelayAwaiter delayAwaiter, ILogger logger)
        {
            _tracker = tracker;
            _delayAwaiter = delayAwaiter;
            _logger = logger;
        }

        public bool EventTrackerEnabled { get; set; }

        public MixpanelHttpResponse Send(params MixpanelEvent[] events)
        {
            // The flag is checked before each attempt. Disabling tracking while a retry is waiting
            // therefore ends the loop with null, even after failed tries.
            while (EventTrackerEnabled)
            {
                var response = _tracker.Track(events);
                if (!response.IsRecoverableError())
                {
                    // Reset runs after every final answer, whether success, refusal or giving up,
                    // so the next batch starts the awaiter afresh.
                    _delayAwaiter.Reset();
                    return response;
                }

                _logger.Warn($"Mixpanel request failed with status {response.StatusCode}");
                // When Wait returns false there are no more retries, and the last recoverable
                // response is returned. Process treats that response as a reason to keep the
                // events.
                if (!_delayAwaiter.Wait())
                {
                    _delayAwaiter.Reset();
                    return response;
                }
            }
            return null;
        }
    }
}
