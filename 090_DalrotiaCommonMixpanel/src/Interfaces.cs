/*
 * These are the public contracts for sending Mixpanel events and for resending events stored on
 * disk, plus the factory that creates both, given a storage path, a project token, a user id and
 * common properties. An availability monitor signals when Mixpanel becomes reachable again. An
 * internal sampling strategy keeps per-event, per-date counters and raises ThresholdReached.
 */
using System;
using System.Collections.Generic;
using Dalrotia.Common.Mixpanel.Logging;

namespace Dalrotia.Common.Mixpanel
{
    /// <summary>Tracks events for one Mixpanel project and user.</summary>
    public interface IEventTracker : IDisposable
    {
        /// <summary>
        /// This is settable at any time, so callers can turn sending on or off for an existing
        /// tracker.
        /// </summary>
        bool EventTrackerEnabled { get; set; }
        event EventHandler TrackingCompleted;
        void TrackAsync(string eventName, IDictionary<string, object> additionalEventProperties = null);
        void TrackAsync(string eventName, DateTime eventTimeStamp, IDictionary<string, object> additionalEventProperties = null);
        /// <summary>
        /// Unlike TrackAsync, this returns a string to the caller.
        /// </summary>
        string Postpone(string eventName, IDictionary<string, object> additionalEventProperties = null);
    }

    /// <summary>Sends the events stored on disk by earlier trackers.</summary>
    public interface IUnsentEventsTracker : IDisposable
    {
        bool EventTrackerEnabled { get; set; }
        event EventHandler TrackingCompleted;
        void TrackUnsentEventsAsync();
        void TrackUnsentEventsAsync(IDictionary<string, object> additionalProperties);
        /// <summary>
        /// The file overload names one stored file, while the others take no file argument.
        /// </summary>
        void TrackUnsentEventsAsync(string file, IDictionary<string, object> additionalProperties);
    }

    public interface IMixpanelEventTrackerFactory
    {
        IEventTracker CreateTracker(string storagePath, string trackingToken, string distinctId, IDictionary<string, object> commonProperties);
        /// <summary>
        /// Each method has an overload taking an ILogger alongside one without it.
        /// </summary>
        IEventTracker CreateTracker(string storagePath, string trackingToken, string distinctId, IDictionary<string, object> commonProperties, ILogger logger);
        IUnsentEventsTracker CreateUnsentEventsTracker(string storagePath);
        IUnsentEventsTracker CreateUnsentEventsTracker(string storagePath, ILogger logger);
    }

    /// <summary>Tells whether Mixpanel can be reached now.</summary>
    public interface IMixpanelAvailabilityMonitor
    {
        event EventHandler<EventArgs> AvailabilityChanged;
        bool IsAvailable { get; }
    }

    internal interface ISamplingStrategy : IDisposable
    {
        /// <summary>
        /// The event's argument is the event name whose threshold was reached.
        /// </summary>
        event Action<string> ThresholdReached;
        bool IsThresholdReached(string eventName, DateTime date);
        bool TryIncreaseEventCounter(string eventName, DateTime date);
    }
}

namespace Dalrotia.Common.Mixpanel.Extensions
{
    /// <summary>
    /// The two ways to settle a conflict: keep the existing value, or take the new one.
    /// </summary>
    internal enum ConflictResolutionStrategy
    {
        KeepExisting,
        TakeNew
    }
}
