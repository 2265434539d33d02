using System;
using System.Threading;
using Dalrotia.Optimizer.Core.Services.Interface;
using Microsoft.Practices.Unity;
using Xunit;

namespace Dalrotia.Optimizer.UI.Tests
{
    /// <summary>The UI's proxies (025) over the host's services (030): the polls end on the host's own answers.</summary>
    public class HostAnswersTests
    {
        /// <summary>The licence check stays: these tests begin behind it with their own answer (the feature is there).</summary>
        internal class PaidLicence : Core.Host.Services.LicenseService, ILicenseServiceHost
        {
            public Action<LicenseFeature> Asked = feature => { };
            public new LicenseFeatureResponse GetFeature(LicenseFeatureArgs args)
            {
                Asked(args.Feature);
                return new LicenseFeatureResponse { Response = EResponse.Success, Available = LicenseFeatureAvailable.Available };
            }
        }

        private static IUnityContainer UiOverPaidHost(out PaidLicence licence)
        {
            var container = HostedUiTests.UiContainer(out var host);
            host.Host.RegisterInstance<ILicenseServiceHost>(licence = host.Host.Resolve<PaidLicence>());
            return container;
        }

        // Boot optimizer: the UI's boot scan keeps polling while the host scans (here held at its first licence
        // question until the UI has had a progress report), and ends when the host says the scan is finished.
        [Fact]
        public void BootScanPollFollowsTheHostsScan()
        {
            var container = UiOverPaidHost(out var licence);
            var progressed = new ManualResetEventSlim();
            licence.Asked = feature => { if (feature == LicenseFeature.BootOptimizerProtection) progressed.Wait(20000); };
            var scan = container.Resolve<IBootScanServiceClient>();
            var finished = new ManualResetEventSlim();
            scan.OnProgress += status => progressed.Set();
            scan.OnFinished += cancelled => finished.Set();
            try
            {
                Assert.Equal(EResponse.Success, scan.Analyze(new BootScanAnalyzeArgs { SessionId = 1 }).Response);
                Assert.True(finished.Wait(60000));
                Assert.True(progressed.IsSet);
                Assert.Equal(EResponse.Finished, scan.GetStatus().Response);
            }
            finally
            {
                progressed.Set();
            }
        }

        /// <summary>The host's boot scan: its first status request fails, later ones answer that the scan is finished.</summary>
        private class FirstStatusFailsBootScan : IBootScanServiceHost
        {
            public int Polls;
            public DefaultResponse Analyze(BootScanAnalyzeArgs args) => new DefaultResponse { Response = EResponse.Success };
            public DefaultResponse Cancel() => new DefaultResponse { Response = EResponse.Success };
            public BootScanGetStatusResponse GetStatus() =>
                Interlocked.Increment(ref Polls) == 1 ? throw new InvalidOperationException("no answer") : new BootScanGetStatusResponse { Response = EResponse.Finished };
        }

        // Boot optimizer: a status request that fails ends that poll, and a later Analyze polls the host again.
        [Fact]
        public void BootScanPollsAgainAfterAFailedStatusRequest()
        {
            var container = HostedUiTests.UiContainer(out var host);
            var hostScan = new FirstStatusFailsBootScan();
            host.Host.RegisterInstance<IBootScanServiceHost>(hostScan);
            var scan = container.Resolve<IBootScanServiceClient>();
            var finished = new ManualResetEventSlim();
            scan.OnFinished += cancelled => finished.Set();
            scan.Analyze(new BootScanAnalyzeArgs { SessionId = 1 });
            Assert.True(SpinWait.SpinUntil(() => hostScan.Polls == 1, 10000));
            Assert.True(SpinWait.SpinUntil(() => { scan.Analyze(new BootScanAnalyzeArgs { SessionId = 1 }); return finished.Wait(100); }, 10000));
        }

        // Power modes: a paid switch applies the mode's service profile; here (no Windows services under Mono) the
        // profile changer throws, and the switch ends, answering the failure the UI's poll stops on; the proxy then
        // tells the page that the switch ended, not done, so the page leaves its busy state.
        [Fact]
        public void FailedPowerSwitchEndsAsFailed()
        {
            var container = UiOverPaidHost(out _);
            var power = container.Resolve<IPowerModeServiceClient>();
            var ended = new ManualResetEventSlim();
            var result = NotificationResult.Success;
            power.OnSwitchCurrentMode += r => { result = r; ended.Set(); };
            Assert.Equal(EResponse.Success, power.SwitchCurrentMode(new SwitchModeRequest(PowerMode.Turbo, null, false)).Response);
            Assert.True(SpinWait.SpinUntil(() => power.GetSwitchingProgress().Response != EResponse.InProgress, 20000));
            Assert.Equal(EResponse.Failed, power.GetSwitchingProgress().Response);
            Assert.True(ended.Wait(10000));
            Assert.NotEqual(NotificationResult.Success, result);
        }
    }
}
