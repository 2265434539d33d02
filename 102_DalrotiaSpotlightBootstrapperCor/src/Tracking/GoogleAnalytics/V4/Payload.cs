/*
 * Data contracts for the GA4 Measurement Protocol body. A payload holds a client id, a
 * non-personalized-ads flag and an array of events; each event has a name plus session parameters.
 * DataMember names set the snake_case JSON keys, and Order fixes their sequence when a
 * data-contract serializer writes them.
 */
using System.Runtime.Serialization;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Tracking.GoogleAnalytics.V4
{
    [DataContract]
    internal class Payload
    {
        public Payload(string clientId, params Event[] events)
        {
            ClientId = clientId;
            // A null array becomes an empty one, so "events" serializes as [] rather than null.
            // Calling with no events through params already yields an empty array.
            Events = events ?? new Event[0];
        }

        [DataMember(Name = "client_id", Order = 0)]
        public string ClientId { get; set; }

        /// <summary>
        /// The constructor never sets this, so it is false unless assigned later.
        /// </summary>
        [DataMember(Name = "non_personalized_ads", Order = 1)]
        public bool NonPersonalizedAds { get; set; }

        [DataMember(Name = "events", Order = 2)]
        public Event[] Events { get; set; }
    }

    [DataContract]
    internal class Event
    {
        public Event(string name, EventParams eventParams)
        {
            Name = name;
            Params = eventParams;
        }

        [DataMember(Name = "name", Order = 0)]
        public string Name { get; set; }

        [DataMember(Name = "params", Order = 1)]
        public EventParams Params { get; set; }
    }

    [DataContract]
    internal class EventParams
    {
        [DataMember(Name = "session_id", Order = 0)]
        public string SessionId { get; set; }

        [DataMember(Name = "download_source", Order = 1)]
        public string DownloadSource { get; set; }

        /// <summary>
        /// Sent as a string, like the session id.
        /// </summary>
        [DataMember(Name = "session_number", Order = 2)]
        public string SessionNumber { get; set; }
    }
}
