using System;
using System.Collections.Generic;

namespace Dalrotia.Common.Mixpanel.Mixpanel.NET.Events
{
    /// <summary>How the event's time is corrected by the server time before sending.</summary>
    public enum AdjustedTimeType
    {
        Default,
        None,
        Postponed
    }

    /// <summary>One event as stored on disk and sent to Mixpanel.</summary>
    public sealed class MixpanelEvent
    {
        public MixpanelEvent(string trackingToken, string distinctId, string id, string name, DateTime clientTime, IDictionary<string, object> properties)
        {
            TrackingToken = trackingToken;
            DistinctId = distinctId;
            Id = id;
            Name = name;
            ClientTime = clientTime;
            Properties = properties ?? new Dictionary<string, object>();
        }

        public string TrackingToken { get; set; }
        public string DistinctId { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }
        public DateTime ClientTime { get; set; }
        public IDictionary<string, object> Properties { get; set; }
        public DateTime? AdjustedTime { get; set; }
        public AdjustedTimeType AdjustedTimeType { get; set; }
    }
}
