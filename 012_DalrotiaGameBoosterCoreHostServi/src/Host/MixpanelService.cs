// The analytics service the view models take (IMixpanelService has no implementation in the first commit),
// handing on to the suite's Mixpanel tracker (090), with the event names of the sibling products' hosts. The project
// token (registry value MixpanelToken under the product key) is a setting, as is the address (MixpanelUrl); without
// a token nothing is sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Dalrotia.Common.Mixpanel;
using Dalrotia.Common.Mixpanel.Mixpanel.NET;
using Dalrotia.Common.Mixpanel.Processing;
using Dalrotia.GameBooster.Core.CommonUtils;
using Dalrotia.GameBooster.Core.Contracts;
using Microsoft.Win32;

namespace Dalrotia.GameBooster.Core.Host.Services
{
    /// <summary>
    /// Sends events through a tracker that is built on first use. Each event carries a copy of the
    /// profile properties plus at most one event-specific property.
    /// </summary>
    public class MixpanelService : IMixpanelService
    {
        /// <summary>
        /// Shared between callers and the timer thread, so every access takes its lock.
        /// </summary>
        private readonly Dictionary<string, object> _profile = new Dictionary<string, object>();
        private IEventTracker _tracker;
        private Timer _profileTimer;

        private IEventTracker Tracker
        {
            get
            {
                // The token is read on every access, but the tracker is built only once; after
                // that, removing the token does not stop sending.
                var token = Registry.GetValue(GlobalDefinitions.ProductRegKey, "MixpanelToken", null) as string;
                if (_tracker == null && !string.IsNullOrEmpty(token))
                {
                    // The tracker gets a folder under the common application data, named for the
                    // machine, with Product "GameBooster" on every event.
                    var storage = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Dalrotia", "GameBooster", "Mixpanel");
                    _tracker = new TrackerFactory(Registry.GetValue(GlobalDefinitions.ProductRegKey, "MixpanelUrl", null) as string)
                        .CreateTracker(storage, token, Environment.MachineName, new Dictionary<string, object> { { "Product", "GameBooster" } });
                    _tracker.EventTrackerEnabled = true;
                }
                return _tracker;
            }
        }

        private DefaultResponse Track(string eventName, string key = null, string value = null)
        {
            // Without a token the event is dropped and Error is returned.
            if (Tracker == null)
                return new DefaultResponse { Response = EResponse.Error };
            Dictionary<string, object> properties;
            lock (_profile)
                properties = new Dictionary<string, object>(_profile);
            if (key != null)
                properties[key] = value;
            // The outcome of sending is not awaited, so Ok means only that the event was handed to
            // the tracker.
            Tracker.TrackAsync(eventName, properties);
            return new DefaultResponse { Response = EResponse.Ok };
        }

        public DefaultResponse SendShowScreenEvent(MixpanelSendEventArgs args) => Track("Show Screen", "Screen", args.Section);

        public DefaultResponse SendClickEvent(MixpanelSendEventArgs args) => Track("Button Click", "Button", args.Section);

        public DefaultResponse SendAppOpenedEvent() => Track("App Opened");

        /// <summary>The profile properties go with every later event.</summary>
        public DefaultResponse UpdateProfileProperty(MixpanelProfilePropertyArgs args)
        {
            lock (_profile)
                _profile[args.Key] = args.Value;
            return new DefaultResponse { Response = EResponse.Ok };
        }

        /// <summary>Sends the profile properties now and once a day.</summary>
        public DefaultResponse StartPeriodicalProfileUpdate()
        {
            if (_profileTimer == null)
                _profileTimer = new Timer(_ => Track("Profile Update"), null, TimeSpan.Zero, TimeSpan.FromDays(1));
            return new DefaultResponse { Response = EResponse.Ok };
        }

        private class TrackerFactory : MixpanelEventTrackerFactory
        {
            private readonly string _url;

            public TrackerFactory(string url)
            {
                _url = url;
            }

            public override IMixpanelClientOptionsFactory CreateOptionsFactory() =>
                string.IsNullOrEmpty(_url) ? base.CreateOptionsFactory() : new Options(new Uri(_url));
        }

        private class Options : IMixpanelClientOptionsFactory
        {
            private readonly Uri _url;

            public Options(Uri url)
            {
                _url = url;
            }

            /// <summary>
            /// Sets only the URL; every other option keeps its MixpanelClientOptions default.
            /// </summary>
            public MixpanelClientOptions Create() => new MixpanelClientOptions { MixpanelUrl = _url };
        }
    }
}
