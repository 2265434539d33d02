using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dalrotia.Mixpanel;

namespace Dalrotia.Connect.Installer.Telemetry
{
    /// <summary>
    /// The installer's event tracker. No Mixpanel project token is part of this source, so events
    /// are written to the installer log instead of being sent.
    /// </summary>
    public class Tracker : IEventTracker
    {
        public static Tracker Instance { get; } = new Tracker();

        public Task TrackEventAsync(string eventName, IDictionary<string, object> properties) =>
            Task.Run(() => TrackEventSync(eventName, properties));

        public void TrackEventSync(string eventName, IDictionary<string, object> properties)
        {
            var values = string.Join(", ", (properties ?? new Dictionary<string, object>()).Select(p => $"{p.Key}={p.Value}"));
            Logger.Instance.Info($"Event '{eventName}': {values}");
        }
    }
}
