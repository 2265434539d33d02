namespace Dalrotia.Common.Mixpanel
{
    using System.Collections.Generic;
    using Delays;
    using Logging;
    using Processing;

    /// <summary>
    /// Builds a fresh builder on every call, so each tracker gets its own options, delay awaiter
    /// and sampling strategy, and daily caps are never shared between trackers.
    /// </summary>
    public class MixpanelEventTrackerFactory : IMixpanelEventTrackerFactory
    {
        /// <summary>Creates new instance of <see cref="IEventTracker"/></summary>
        /// <param name="storagePath">Path for persistent storage. It is required for this object. Unprocessed events will be stored there.</param>
        /// <param name="trackingToken">Mixpanel token for specific project</param>
        /// <param name="distinctId">User identificator</param>
        /// <param name="commonProperties">Properties that will be exposed in any occured event.</param>
        /// <returns>new instance of tracker without logger...</returns>
        public IEventTracker CreateTracker(string storagePath, string trackingToken, string distinctId, IDictionary<string, object> commonProperties)
        {
            return BuildEventTracker(trackingToken, distinctId, commonProperties, storagePath);
        }

        /// <summary>Creates new instance of <see cref="IEventTracker"/></summary>
        /// <param name="storagePath">Path for persistent storage. It is required for this object. Unprocessed events will be stored there.</param>
        /// <param name="trackingToken">Mixpanel token for specific project</param>
        /// <param name="distinctId">User identificator</param>
        /// <param name="commonProperties">Properties that will be exposed in any occured event.</param>
        /// <param name="logger">Optional provided logger for error logging. By default NullLogger is used.</param>
        /// <returns>new instance of tracker with provided logger...</returns>
        public IEventTracker CreateTracker(string storagePath, string trackingToken, string distinctId, IDictionary<string, object> commonProperties, ILogger logger)
        {
            return BuildEventTracker(trackingToken, distinctId, commonProperties, storagePath, logger);
        }

        /// <summary>Creates new instance of <see cref="IUnsentEventsTracker"/></summary>
        /// <param name="storagePath">Path for persistent storage. It is required for this object. Unprocessed events will be stored there.</param>
        /// <returns>new instance of unsent events tracker. This object, when called <see cref="IUnsentEventsTracker.TrackUnsentEventsAsync()"/>, will try to track everything what 
        /// is in <paramref name="storagePath"/></returns>
        public IUnsentEventsTracker CreateUnsentEventsTracker(string storagePath)
        {
            return BuildUnsentEventsTracker(storagePath);
        }

        /// <summary>Creates new instance of <see cref="IUnsentEventsTracker"/></summary>
        /// <param name="storagePath">Path for persistent storage. It is required for this object. Unprocessed events will be stored there.</param>
        /// <returns>new instance of unsent events tracker with provided <paramref name="logger"/>. This object, when called <see cref="IUnsentEventsTracker.TrackUnsentEventsAsync()"/>, will try to 
        /// track everything what is in <paramref name="storagePath"/></returns>
        public IUnsentEventsTracker CreateUnsentEventsTracker(string storagePath, ILogger logger)
        {
            return BuildUnsentEventsTracker(storagePath, logger);
        }

        /// <summary>
        /// Virtual so a subclass can supply different client options; both tracker kinds call it
        /// once per build.
        /// </summary>
        public virtual IMixpanelClientOptionsFactory CreateOptionsFactory()
        {
            return new MixpanelClientOptionsFactory();
        }

        /// <summary>
        /// Null by default; a subclass overrides this to hand the builder its own awaiter.
        /// </summary>
        public virtual IDelayAwaiter CreateCustomDelayAwaiter()
        {
            return null;
        }

        /// <summary>
        /// A new instance per build, so event counts start at zero for every tracker created.
        /// </summary>
        private ISamplingStrategy CreateSamplingStrategy()
        {
            return new SamplingStrategy();
        }

        private UnsentEventsTracker BuildUnsentEventsTracker(string storagePath, ILogger logger = null)
        {
            // Without a logger, falls back to the facade logger named "UnsentEventsTracker".
            var mixBilder = new MixpanelEventTrackerBuilder(storagePath, CreateOptionsFactory(), logger ?? LoggerFacade.GetLogger("UnsentEventsTracker"), CreateCustomDelayAwaiter(), CreateSamplingStrategy());
            return mixBilder.BuildUnsentEventsTracker();
        }

        private MixpanelEventTracker BuildEventTracker(string trackingToken, string distinctId, IDictionary<string, object> commonProperties, string storagePath, ILogger logger = null)
        {
            // Without a logger, falls back to the facade logger named "MixpanelEventTracker".
            var mixBilder = new MixpanelEventTrackerBuilder(storagePath, CreateOptionsFactory(), logger ?? LoggerFacade.GetLogger("MixpanelEventTracker"), CreateCustomDelayAwaiter(), CreateSamplingStrategy());
            return mixBilder.BuildEventTracker(trackingToken, distinctId, commonProperties);
        }
    }
}
