using System;
using Dalrotia.Acp;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.Acp.Resources;
using Dalrotia.OE.AvConnector;
using Dalrotia.OE.ServiceHost.AcpMessageRepository;
using Dalrotia.OE.WinCore;
using Xunit;
using ITimeoutTimer = Dalrotia.OE.WinCore.Interface.ITimeoutTimer;

namespace Dalrotia.OE.ServiceHost.Tests
{
    [Collection("Host statics")]
    public class AppStatusProxyTests
    {
        [Fact]
        public void GuardDownStatus_WhenTheGuardStops_SaysTheProtectionIsDown()
        {
            var broker = new AcpMessageBroker("launcher");
            var check = new CheckTimer();
            new AppStatusProxy(new ResourceLocation("antivirus", "/app-statuses"), "launcher.proxy.antivirus", broker, new OneShotTimer(), check, new ErrorCodeLocalizedStringMapper(), new GuardStopped());
            string displayText = null;
            broker.CreateSubscription<AppStatus>(new ResourceLocation("launcher.proxy.antivirus", "/app-statuses"), n => displayText = n.Payload.Data.Attributes.Value["display_text"]);

            // The availability check finds the guard not running.
            check.Fire();

            Assert.Equal("Real-time protection is disabled", displayText);
        }

        private sealed class CheckTimer : ITimeoutTimer
        {
            public event EventHandler Elapsed;
            public void Start(TimeSpan interval, TimeSpan timeout) { }
            public void Stop() { }
            public bool IsRunning() => false;
            public void Fire() => Elapsed?.Invoke(this, EventArgs.Empty);
            public void Dispose() { }
        }

        private sealed class GuardStopped : IAvAvailabiliyProvider
        {
            public bool CanGetAvState() => true;
            public bool IsInstalled() => true;
            public bool IsGuardRunning() => false;
            public bool IsWindowsStarting() => false;
        }
    }
}
