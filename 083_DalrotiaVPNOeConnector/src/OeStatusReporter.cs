/*
 * Sends this device's VPN app-instance status to the OE API on a timer, at most once per update
 * interval, even across restarts. Start arms a one-shot timer, and each tick runs SendReport.
 * SendReport either skips or calls DoReportStatus, stamps ProductSettings.LastOeReport and re-arms
 * the same timer for the time left in the interval. ReportStatus fetches the VPN app instances,
 * picks the one for this device, and PUTs a fresh instance carrying the status provider's data and
 * state.
 */
namespace Dalrotia.VPN.OeConnector
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Dalrotia.VPN.Core.Win;
    using Newtonsoft.Json.Linq;
    using Serilog;

    [DiContainer.Export(typeof(IStatusReporter))]
    public sealed class OeStatusReporter : IStatusReporter, IDisposable
    {
        private System.Threading.Timer? oeReportTimer;

        public OeStatusReporter() { }

        public void Start(int delayTimeout, TimeSpan updateInterval)
        {
            // Disposing any earlier timer first keeps repeated Start calls from leaving two timers
            // firing.
            oeReportTimer?.Dispose();

            // A period of 0 makes the timer fire only once; SendReport re-arms it with Change, so
            // reports form a chain rather than a fixed cadence.
            this.oeReportTimer = new System.Threading.Timer(o => Catch.All(() =>
            {
                this.SendReport(updateInterval);
            }), null, delayTimeout, 0);
        }

        private void DoReportStatus()
        {
            // With product improvement off nothing is sent, but SendReport still stamps
            // LastOeReport and reschedules.
            if (!ProductSettings.ProductImprovement)
            {
                return;
            }

            // The report task is not awaited, so the timer callback returns before the PUT
            // completes.
            TaskExtension.CatchAll(this.ReportStatus());
        }

        public async Task<JToken?> ReportStatus()
        {
            var oeApi = new OeApi();
            var jsonToken = await oeApi.Get("app-instances", "filter[app.service]=vpn");
            if (!(jsonToken is JArray instances))
            {
                return null;
            }

            if (instances.Count == 0)
            {
                Log.Debug($"{nameof(OeStatusReporter)}.{nameof(ReportStatus)}: No app instances found.");
                return null;
            }

            var deviceId = await oeApi.GetDeviceId();

            // If no app instance found, use first one just to guarantee the app instance exists.
            var appInstance = new AppInstance((JObject)instances[0]);

            // The loop never breaks, so the last matching instance wins; with no match the first
            // instance stays selected.
            foreach (var json in instances)
            {
                if ((long)json.SelectToken("relationships.device.data.id") == deviceId)
                {
                    appInstance = new AppInstance((JObject)json);
                }
            }

            // Create a new instance to avoid change tracking as using the existing one results in readonly properties.
            var putAppInstance = new AppInstance(appInstance.Id);
            var statusProvider = DiContainer.Resolve<IStatusProvider>();
            if (statusProvider != null)
            {
                statusProvider.SetStatus(putAppInstance.About);
                putAppInstance.State = statusProvider.AppState;
            }

            return await oeApi.Put("app-instances", putAppInstance);
        }

        private void SendReport(TimeSpan updateInterval)
        {
            var now = DateTime.Now;
            var last = ProductSettings.LastOeReport;
            if (last.Add(updateInterval) > now)
            {
                Log.Information("Already reported data to OE.");
            }
            else
            {
                this.DoReportStatus();
                ProductSettings.LastOeReport = now;
                last = now;
            }

            // Example: with a one-hour interval and a report made 59m59.5s ago, the wait is 500
            // ms, which is raised to 1000 ms.
            var x = Math.Max(1000, (int) (last.Add(updateInterval) - now).TotalMilliseconds);
            // The null-forgiving operator relies on Start having created the timer, since this
            // runs only from that timer's callback.
            this.oeReportTimer!.Change(x, 0);
        }

        public void Dispose() => this.oeReportTimer?.Dispose();
    }
}
