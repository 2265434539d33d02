using System.Collections.Concurrent;
using Dalrotia.PrivacyPal.Core.BackendInterfaces;
using Dalrotia.PrivacyPal.Core.Contracts;
using Microsoft.Practices.Unity;
using Xunit;

namespace Dalrotia.PrivacyPal.Tests
{
    public class ScreenEventTests
    {
        // In place of the product's native Mixpanel library (not here): what the host hands it.
        private sealed class Backend : IMixpanelBackend
        {
            public readonly BlockingCollection<string> Events = new BlockingCollection<string>();
            public int NewEvent(string name, string properties) { Events.Add(name + " " + properties); return 0; }
            public int FlushEvents() => 0;
            public int Heartbeat() => 0;
        }

        // The screen event as the UI's client (046) sends it reaches the host's backend as "Show Screen".
        [Fact]
        public void ScreenEventReachesTheHostsEvent()
        {
            using (var container = new UnityContainer())
            {
                container.Resolve<Core.Host.Module>().Initialize();
                var backend = new Backend();
                container.RegisterInstance<IMixpanelBackend>(backend);

                container.Resolve<IMixpanelServiceHost>().SendEvent(new MixpanelSendEventArgs(MixpanelEventName.ShowScreen, MixpanelEventKey.Section, "DashBoard"));

                Assert.True(backend.Events.TryTake(out var sent, 20000));
                Assert.Equal("Show Screen Section=DashBoard;", sent);
            }
        }
    }
}
