/*
 * Tracks named events either right away through the shared event processor or by writing them to
 * persistent storage for later, and a sampling strategy gates both paths. Each event gets the
 * tracker's token and distinct id, a fresh GUID in "N" format, and the common properties merged
 * with a copy of the per-call properties using KeepExisting. When the sampling strategy raises
 * ThresholdReached, the tracker sends a "Rate Limit Reached" event that names the throttled event.
 * On disposal it unsubscribes from the sampling strategy and disposes it.
 */
using System;
using System.Collections.Generic;
using Dalrotia.Common.Mixpanel.Extensions;
using Dalrotia.Common.Mixpanel.Helper;
using Dalrotia.Common.Mixpanel.Mixpanel.NET.Events;
using Dalrotia.Common.Mixpanel.Processing;
using Dalrotia.Common.Mixpanel.Storage;

namespace Dalrotia.Common.Mixpanel
{
    internal sealed partial class MixpanelEventTracker : MixpanelEventTrackerBase, IEventTracker
    {
        readonly string _trackingToken;
        readonly string _distinctId;
        readonly IDictionary<string, object> _commonProperties;
        readonly IPersistentStorage<MixpanelEvent> _eventStorage;
        readonly ISamplingStrategy _samplingStrategy;

        public MixpanelEventTracker(
            string trackingToken, string distinctId, IDictionary<string, object> commonProperties,
            IMixpanelEventSender mixpanelEventSender, IMixpanelEventProcessor mixpanelEventProcessor,
            IServerTimeProvider serverTimeProvider, IThread thread, IPersistentStorage<MixpanelEvent> eventStorage,
            ISamplingStrategy samplingStrategy)
            : base(mixpanelEventSender, mixpanelEventProcessor, serverTimeProvider, thread)
        {
            _trackingToken = trackingToken;
            _distinctId = distinctId;
            _commonProperties = commonProperties;
            _eventStorage = eventStorage;
            _samplingStrategy = samplingStrategy;

            // The handler calls TrackAsync, so each threshold notification produces one more
            // event. That event goes through the sampling counter like any other.
            _samplingStrategy.ThresholdReached += TrackRateLimitEvent;
        }

        public void TrackAsync(string eventName, IDictionary<string, object> additionalEventProperties = null)
        {
            // UTC is used here, and the counter is keyed by the timestamp's Date, so counts are
            // grouped by UTC calendar day.
            TrackAsync(eventName, DateTime.UtcNow, additionalEventProperties);
        }

        public void TrackAsync(string eventName, DateTime eventTimeStamp, IDictionary<string, object> additionalEventProperties = null)
        {
            ThrowIfDisposed();
            // A false result drops the event silently: nothing is stored and nothing is thrown.
            if (!_samplingStrategy.TryIncreaseEventCounter(eventName, eventTimeStamp.Date))
            {
                return;
            }

            var e = CreateEvent(eventName, eventTimeStamp, additionalEventProperties, false);
            MixpanelEventProcessor.ProcessAsync(e);
        }

        public string Postpone(string eventName, IDictionary<string, object> additionalEventProperties = null)
        {
            ThrowIfDisposed();
            var timestamp = DateTime.UtcNow;
            // Unlike TrackAsync, this path calls IsThresholdReached and not
            // TryIncreaseEventCounter.
            if (_samplingStrategy.IsThresholdReached(eventName, timestamp.Date))
            {
                return null;
            }

            var e = CreateEvent(eventName, timestamp, additionalEventProperties, true);
            IPersistentStorageRecord<MixpanelEvent> record;
            // A storage failure also returns null, so the caller cannot tell it apart from a
            // reached threshold.
            if (!_eventStorage.TryAdd(e, out record))
            {
                return null;
            }

            // The record is disposed before the method returns, and only its file name leaves this
            // method.
            using (record)
            {
                return record.FileName;
            }
        }

        protected override void OnDispose()
        {
            // By this point the base class has already marked the tracker disposed, so a late
            // notification would reach a TrackAsync that throws ObjectDisposedException.
            _samplingStrategy.ThresholdReached -= TrackRateLimitEvent;
            _samplingStrategy.Dispose();
        }

        void TrackRateLimitEvent(string eventName)
        {
            var additionalProperties = new Dictionary<string, object>
            {
                {"Event Name", eventName}
            };

            TrackAsync("Rate Limit Reached", additionalProperties);
        }

        MixpanelEvent CreateEvent(string eventName, DateTime eventTimeStamp, IDictionary<string, object> additionalEventProperties, bool isPostponed)
        {
            // Copying keeps later changes the caller makes to its dictionary out of the event; a
            // null input stays null.
            var additionalProperties = additionalEventProperties == null
                ? null
                : new Dictionary<string, object>(additionalEventProperties);

            // When there are no common properties, the copied per-call properties, possibly null,
            // become the event's properties.
            return new MixpanelEvent(_trackingToken, _distinctId, Guid.NewGuid().ToString("N"), eventName, eventTimeStamp, _commonProperties?.Merge(additionalProperties, ConflictResolutionStrategy.KeepExisting) ??  additionalProperties)
            {
                AdjustedTimeType = isPostponed ? AdjustedTimeType.Postponed : AdjustedTimeType.None
            };
        }
    }
}
