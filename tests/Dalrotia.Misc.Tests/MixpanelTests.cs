/*
 * Tests the event tracking client against a local HTTP listener, and tests its daily sampling. The
 * first test has one tracker postpone an event to a file in a fresh temp folder. A second tracker,
 * for unsent events, then reads that folder and posts the event, and the /track request body is
 * decoded to check the event name, distinct id and property. The second test checks that each
 * event name is counted per day.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Dalrotia.Common.Mixpanel;
using Dalrotia.Common.Mixpanel.Mixpanel.NET;
using Dalrotia.Common.Mixpanel.Processing;
using Xunit;

namespace Dalrotia.Misc.Tests
{
    public class MixpanelTests
    {
        /// <summary>
        /// Acts as both the tracker factory and its own options factory, so every client it creates
        /// is pointed at the given URL.
        /// </summary>
        sealed class LocalFactory : MixpanelEventTrackerFactory, IMixpanelClientOptionsFactory
        {
            readonly string _url;
            public LocalFactory(string url) { _url = url; }
            public override IMixpanelClientOptionsFactory CreateOptionsFactory() => this;
            public MixpanelClientOptions Create() => new MixpanelClientOptions { MixpanelUrl = new Uri(_url) };
        }

        /// <summary>
        /// A new GUID-named folder on each call keeps postponed event files from different runs
        /// apart.
        /// </summary>
        static string TempDir() => Path.Combine(Path.GetTempPath(), "mp-" + Guid.NewGuid().ToString("N"));

        [Fact]
        public void PostponedEventIsStoredAndResentToTheEndpoint()
        {
            var dir = TempDir();
            using (var http = new LocalHttp(_ => "1"))
            {
                var factory = new LocalFactory(http.Url);
                using (var tracker = factory.CreateTracker(dir, "tok", "user-1", null))
                {
                    var file = tracker.Postpone("Firewall Blocked", new System.Collections.Generic.Dictionary<string, object> { ["Port"] = 445 });
                    Assert.True(File.Exists(file));
                    Assert.Contains("Firewall Blocked", File.ReadAllText(file));
                }

                using (var unsent = factory.CreateUnsentEventsTracker(dir))
                {
                    var done = new ManualResetEventSlim();
                    // The handler is attached before the send starts so completion cannot be
                    // missed; the wait gives up after 20 seconds.
                    unsent.TrackingCompleted += (s, e) => done.Set();
                    unsent.EventTrackerEnabled = true;
                    unsent.TrackUnsentEventsAsync();
                    Assert.True(done.Wait(20000));
                }

                var track = http.Requests.GetConsumingEnumerable().First(r => r.Url == "/track");
                // The body is form data, "data=" followed by URL-encoded Base64 of UTF-8 JSON, so
                // it is unwrapped in that order.
                var json = Encoding.UTF8.GetString(Convert.FromBase64String(WebUtility.UrlDecode(track.Body.Substring("data=".Length))));
                Assert.Contains("\"event\":\"Firewall Blocked\"", json);
                Assert.Contains("\"distinct_id\":\"user-1\"", json);
                Assert.Contains("\"Port\":445", json);
            }
        }

        [Fact]
        public void SamplingCapsEachEventNameAtHundredPerDay()
        {
            using (var sampling = new SamplingStrategy())
            {
                var reached = 0;
                sampling.ThresholdReached += _ => reached++;
                var day = DateTime.Today;
                // Of 120 tries for name A on one day, only the first 100 are counted, so the
                // counter caps at 100.
                Assert.Equal(100, Enumerable.Range(0, 120).Count(_ => sampling.TryIncreaseEventCounter("A", day)));
                Assert.True(sampling.IsThresholdReached("A", day));
                // The cap is per name and per day: A on the previous day is still accepted, as is
                // B on the same day.
                Assert.True(sampling.TryIncreaseEventCounter("A", day.AddDays(-1)));
                Assert.True(sampling.TryIncreaseEventCounter("B", day));
                // ThresholdReached fired once, for A alone.
                Assert.Equal(1, reached);
            }
        }
    }
}
