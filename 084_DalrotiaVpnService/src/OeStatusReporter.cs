/*
 * Sends a once-a-day status report for this device to a remote API, driven by a one-shot timer
 * that reschedules itself after each run. When the timer fires, it checks the stored last-report
 * date. If no report was sent today and product improvement is enabled, it fetches the
 * subscription list and picks this device's entry. It then copies that entry's about data, adds
 * VPN traffic, connection and Wi-Fi fields, and sends it back with a PUT.
 */
using System;
using Dalrotia.Messaging;
using System.Threading;
using Dalrotia.Core;
using Dalrotia.VPN.Core;
using Dalrotia.VPN.Core.Win;
using Dalrotia.VPN.OeConnector;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Dalrotia.VpnService
{
    public sealed partial class OeStatusReporter : IDisposable
    {
        private readonly IServicePersistentData _persistentData;
        private readonly Timer _reportStatusTimer;

        public OeStatusReporter(IServicePersistentData persistentData, int delayTimeout)
        {
            _persistentData = persistentData;
            // The timer fires once after delayTimeout milliseconds; later runs are scheduled only
            // by _TryReportDailyStatus through Change.
            _reportStatusTimer = new Timer(_onTimer, null, delayTimeout, Timeout.Infinite);
        }

        private void _TryReportStatus()
        {
            if (!ProductSettings.ProductImprovement)
            {
                return;
            }

            // The report is not awaited, so the caller returns at once and LastOeReport is stored
            // even if the request later fails.
            ReportStatus().CatchAll();
        }

        public async Task<JToken> ReportStatus()
        {
            var api = new OeApi();
            var data = await api.Get($"restricted/users/self/devices/self/subscriptions", "YOUR_APP_ID");
            var array = data as JArray;
            if (array != null)
            {
                var deviceId = await api.GetDeviceId();
                var currentInstance = new AppInstance(array[0] as JObject);
                // Stops on the entry whose device_id matches; if none matches, currentInstance is
                // left as the last entry.
                foreach (var item in array)
                {
                    currentInstance = new AppInstance(item as JObject);
                    if ((long)item.SelectToken("device_id") == deviceId)
                    {
                        break;
                    }
                }

                // The about data is deep-cloned so that the added fields do not change the fetched
                // token.
                var reportData = new AppInstance(new JObject { ["Id"] = currentInstance.Id, ["AppAbout"] = currentInstance.About?.DeepClone() ?? new JObject() });
                AddSpecificData(reportData.About);
                return await api.Put($"restricted/users/self/devices/{currentInstance.Id}/subscriptions/YOUR_APP_ID", reportData);
            }

            return null;
        }

        private void AddSpecificData(JToken d)
        {
            d["remaining_traffic"] = _convToken(GetRemainingTrafficMB());
            d["disconnect_timeout"] = _convToken((ulong)(DateTime.Now - ProductSettings.LastConnect).TotalSeconds);
            d["cached_status"] = _convToken(DiContainer.GetValue<VpnState>(ACPFields.State).ToString());
            d["client_version"] = _convToken(ProductSettings.ProductVersion);
            d["server_name"] = _convToken(DiContainer.GetValue<string>(ACPFields.ServerName));
            d["last_connect"] = _convToken(_serialize(ProductSettings.LastConnect));
            d["last_connect_local_tz"] = _convToken(_serialize(DateTime.Now));

            // A null _persistentData reports zero for the count and each window.
            d["known_wifi_count"] = _convToken(_persistentData?.KnownWiFis?.Count ?? 0);
            var knownWifiTimestamps = new JObject();
            knownWifiTimestamps.Add("daily", _convToken(_persistentData?.GetConnectedWifis((uint)KnownWifiTimeIndex.LastDay) ?? 0));
            knownWifiTimestamps.Add("weekly", _convToken(_persistentData?.GetConnectedWifis((uint)KnownWifiTimeIndex.LastWeek) ?? 0));
            knownWifiTimestamps.Add("monthly", _convToken(_persistentData?.GetConnectedWifis((uint)KnownWifiTimeIndex.LastMonth) ?? 0));
            d["known_wifi_timestamps"] = knownWifiTimestamps;
        }

        internal static long GetRemainingTrafficMB()
        {
            const int size = 1024 * 1024;

            var part1 = DiContainer.GetValue<ulong>(ACPFields.ParamUsageBasedBilling); // size

            // A zero limit returns int.MaxValue instead of a computed value.
            if (part1 == 0)
                return int.MaxValue;

            var part2 = DiContainer.GetValue<ulong>(ACPFields.ParamUsageBasedBillingUsage); // usage

            // Unsigned subtraction is done in the safe order, then divided to whole MiB. For
            // example, a 500 MiB limit with 100 MiB used gives 400, and a 100 MiB limit with 150
            // MiB used gives -50.
            if (part1 >= part2)
            {
                return (long) ((part1 - part2)/size);
            }

            return - (long)((part2 - part1) / size);
        }

        private string _serialize(DateTime dt)
        {
            // Dates such as default(DateTime), year 1, are sent as an empty string.
            if (dt.Year < 1900)
            {
                return string.Empty;
            }
            // The Z suffix is appended without converting the value to UTC.
            return $"{dt.ToString("yyyy-MM-dd'T'HH:mm:ss.fff")}Z";
        }

        private void _onTimer(object state)
        {
            Catch.All(_TryReportDailyStatus);
        }

        private void _TryReportDailyStatus()
        {
            DateTime lastReport;
            DateTime clientDateTime;

            //выполнять раз в сутки
            lastReport = ProductSettings.LastOeReport;
            clientDateTime = DateTime.Now;

            // Compares calendar days, not a 24-hour span, so a report late yesterday does not
            // block one today.
            if (lastReport.Year == clientDateTime.Year && lastReport.DayOfYear == clientDateTime.DayOfYear)
            {
                Log.Information("Status already reported");
            }
            else
            {
                _TryReportStatus();

                clientDateTime = DateTime.Now;
                ProductSettings.LastOeReport = clientDateTime;
                lastReport = clientDateTime;
            }

            // Waits until one day after the last report, truncated to whole seconds; a period of 0
            // keeps the timer one-shot. For example, a report at 10:00:00 followed by this line at
            // 10:00:05 gives 86,395,000 ms.
            _reportStatusTimer.Change((int)(lastReport.AddDays(1) - DateTime.Now).TotalSeconds * 1000, 0);
        }

        public void Dispose()
        {
            _reportStatusTimer?.Dispose();
        }

    }
}
