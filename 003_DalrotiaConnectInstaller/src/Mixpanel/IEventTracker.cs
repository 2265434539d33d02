using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dalrotia.Mixpanel
{
    /// <summary>Sends named telemetry events with their properties.</summary>
    public interface IEventTracker
    {
        Task TrackEventAsync(string eventName, IDictionary<string, object> properties);

        /// <summary>Returns once the event is sent, for use right before the process ends.</summary>
        void TrackEventSync(string eventName, IDictionary<string, object> properties);
    }
}
