/*
 * Builds one set of components: a thread wrapper, an event sender, a server time provider,
 * JSON-backed persistent event storage and an event processor. It passes those same instances to
 * every tracker it creates. As a result, event trackers and the unsent-events tracker share one
 * processor, and event trackers also share the storage and the sampling strategy. Disposing any
 * tracker disposes the shared processor, and disposing an event tracker also disposes the shared
 * sampling strategy.
 */
using System;
using System.Collections.Generic;
using Dalrotia.Common.Mixpanel.Delays;
using Dalrotia.Common.Mixpanel.Helper;
using Dalrotia.Common.Mixpanel.Logging;
using Dalrotia.Common.Mixpanel.Mixpanel.NET;
using Dalrotia.Common.Mixpanel.Mixpanel.NET.Events;
using Dalrotia.Common.Mixpanel.Processing;
using Dalrotia.Common.Mixpanel.Storage;

namespace Dalrotia.Common.Mixpanel
{
    internal class MixpanelEventTrackerBuilder
    {
        internal readonly IThread _thread;
        internal readonly IMixpanelEventSender _mixpanelEventSender;
        internal readonly IServerTimeProvider _serverTimeProvider;
        internal readonly IMixpanelEventProcessor _eventProcessor;
        internal readonly IPersistentStorage<MixpanelEvent> _eventStorage;
        internal readonly ISamplingStrategy _samplingStrategy;

        public MixpanelEventTrackerBuilder(string storagePath, IMixpanelClientOptionsFactory optionsFactory, ILogger logger, IDelayAwaiter delayAwaiter, ISamplingStrategy samplingStrategy)
        {
            _samplingStrategy = samplingStrategy;
            _thread = new ThreadWrapper(logger);
            // A delay awaiter passed in by the caller is used as is; null falls back to the
            // default increasing back-off.
            delayAwaiter = delayAwaiter ?? CreateDelayAwaiter(_thread);
            _mixpanelEventSender = new MixpanelEventSender(new MixpanelTracker(new MixpanelHttp(), optionsFactory), delayAwaiter, logger);
            _serverTimeProvider = new MixpanelServerTimeProvider(optionsFactory, new MixpanelHttp(), logger);
            _eventStorage = new PersistentStorage<MixpanelEvent>(storagePath, new JsonConverter<MixpanelEvent>(logger), logger);
            // The processor is created last because it needs the storage, sampling strategy,
            // sender, time provider and thread built above.
            _eventProcessor = new MixpanelEventProcessor(_eventStorage, _samplingStrategy, new QueueProcessorFactory(optionsFactory, _thread), _mixpanelEventSender, _serverTimeProvider, _thread, logger);
        }

        public MixpanelEventTracker BuildEventTracker(string trackingToken, string distinctId, IDictionary<string, object> commonProperties)
        {
            return new MixpanelEventTracker(trackingToken, distinctId, commonProperties, _mixpanelEventSender, _eventProcessor, _serverTimeProvider, _thread, _eventStorage, _samplingStrategy);
        }

        public UnsentEventsTracker BuildUnsentEventsTracker()
        {
            // No token, distinct id, storage or sampling strategy is passed, so this tracker can
            // only use the base-class members.
            return new UnsentEventsTracker(_mixpanelEventSender, _eventProcessor, _serverTimeProvider, _thread);
        }

        static IDelayAwaiter CreateDelayAwaiter(IThread thread)
        {
            var initialDelay = TimeSpan.FromSeconds(1);
            var maxiumumDelay = TimeSpan.FromMinutes(5);
            // 0.5 * 1000 ms is 500 ms, so the random offset lies between -500 ms and +500 ms.
            var randValue = TimeSpan.FromMilliseconds(0.5 * 1000);
            var randomTimeSpan = new RandomTimeSpan(-randValue, randValue);
            
            // The growth function doubles the previous delay: 1 s, 2 s, 4 s, 8 s and so on, with 5
            // minutes passed as the maximum and the random offset passed alongside.
            return new IncreasingDelayAwaiter(thread, initialDelay, maxiumumDelay, prevDelay => new TimeSpan(prevDelay.Ticks * 2), randomTimeSpan);
        }
    }
}
