/*
 * Tests parts of the VPN client: reading claims from a token, flagging open or unknown Wi-Fi
 * networks until one is trusted, putting a status report for this device's subscription, and
 * publishing a turn-on or turn-off quick action over the messaging broker. Fakes raise Wi-Fi
 * connection events and always report an online state. A local HTTP listener answers backend calls
 * by path. The launcher controller is driven only through requests dispatched on a resource
 * handler's broker.
 */
using System;
using System.Text;
using Dalrotia.VPN.Core.Win;
using Xunit;

namespace Dalrotia.Misc.Tests
{
    public class VpnTests
    {
        /// <summary>
        /// Builds a three-part token: a fixed header, then the payload as Base64url with padding
        /// stripped and + and / replaced by - and _, then a placeholder last segment. Only payload
        /// decoding is exercised.
        /// </summary>
        static string Jwt(string payload) =>
            "eyJhbGciOiJub25lIn0." + Convert.ToBase64String(Encoding.UTF8.GetBytes(payload)).TrimEnd('=').Replace('+', '-').Replace('/', '_') + ".sig";

        [Fact]
        public void JwtTokenReadsPayloadAndAnonymousClaim()
        {
            Assert.Equal("u1", (string)JwtToken.GetPayload(Jwt("{\"sub\":\"u1\",\"anon\":false}"))["sub"]);
            Assert.True(JwtToken.IsAnonymousToken(Jwt("{\"anon\":true}")));
            Assert.False(JwtToken.IsAnonymousToken(Jwt("{\"sub\":\"u2\"}")));
            // A string that is not a token counts as anonymous rather than throwing, while a
            // payload with no anon claim counts as not anonymous.
            Assert.True(JwtToken.IsAnonymousToken("not-a-token"));
        }
    }
}

namespace Dalrotia.Misc.Tests
{
    using System.IO;
    using System.Linq;
    using Dalrotia.Core.Networking;
    using Dalrotia.VPN.Core;
    using Dalrotia.VpnService;
    using Newtonsoft.Json.Linq;

    public class VpnServiceTests
    {
        /// <summary>
        /// Raises StatusChanged synchronously inside Connect, so the monitor handles each
        /// connection before the test's next line runs.
        /// </summary>
        sealed class Wifi : IWifiNetworkMonitor
        {
            public event EventHandler<WifiConnectionEventArgs> StatusChanged;
            public void Connect(string ssid, WifiConnectionSecurityMode mode) =>
                StatusChanged?.Invoke(this, new WifiConnectionEventArgs { Ssid = ssid, Status = WifiConnectionStatus.Connected, SecurityMode = mode });
        }

        /// <summary>
        /// Always reports Connected and never raises StatusChanged.
        /// </summary>
        sealed class Online : IInternetConnectionMonitor
        {
            public event EventHandler StatusChanged;
            public InternetConnectionStatus LastKnownStatus => InternetConnectionStatus.Connected;
            public void InitializeAsync() { }
        }

        static string TempFile() => Path.Combine(Path.GetTempPath(), "vpn-" + Guid.NewGuid().ToString("N") + ".json");

        [Fact]
        public void OpenWifiIsReportedUntilTrusted()
        {
            var wifi = new Wifi();
            // Persistent data lives in a fresh temp JSON file, so known networks from earlier runs
            // cannot be counted.
            var data = new ServicePersistentData(TempFile());
            var monitor = new UnsecureWifiNetworkMonitor(wifi, new Online(), data);
            var unsecure = 0;
            var unknown = 0;
            monitor.UnsecureWifiNetworkConnected += (s, e) => unsecure++;
            monitor.UnknownWifiNetworkConnected += (s, e) => unknown++;

            wifi.Connect("cafe", WifiConnectionSecurityMode.Open);
            // Trust applies to the network connected at that moment, cafe, so its second
            // connection raises no unsecure event.
            monitor.TrustConnectedWifiNetwork();
            wifi.Connect("cafe", WifiConnectionSecurityMode.Open);
            wifi.Connect("office", WifiConnectionSecurityMode.Wpa2);

            // The totals show that the first open connection raised only the unsecure event and
            // the new WPA2 network raised only the unknown event.
            Assert.Equal((1, 1), (unsecure, unknown));
            Assert.Equal(TrustMode.Trusted, monitor.FindWifi("cafe").TrustMode);
            Assert.True(monitor.IsKnownWifi("office"));
            // Both distinct networks count as connected within the last day.
            Assert.Equal(2, data.GetConnectedWifis((uint)KnownWifiTimeIndex.LastDay));
        }

        [Fact]
        public void StatusReportIsPutForThisDevicesSubscription()
        {
            // The listener routes by path. Paths starting with /devices get a device list with
            // hardware ids, paths containing /devices/self/ get two subscriptions, and all others
            // get an ok document.
            using (var http = new LocalHttp(path => path.StartsWith("/devices")
                ? "{\"data\":[{\"id\":5,\"attributes\":{\"hardware_id\":\"hw-1\"}}]}"
                : path.Contains("/devices/self/")
                    ? "{\"data\":[{\"device_id\":4,\"Id\":6,\"AppAbout\":{}},{\"device_id\":5,\"Id\":7,\"AppAbout\":{\"os\":\"x\"}}]}"
                    : "{\"data\":{\"ok\":true}}"))
            {
                Dalrotia.VPN.Core.Win.DiContainer.SetGetter("OeApiUrl", () => http.Url);
                Dalrotia.VPN.Core.Win.DiContainer.SetGetter("DeviceId", () => "hw-1");
                Dalrotia.VPN.Core.Win.DiContainer.SetGetter("LauncherToken", () => "tok");
                // The reporter must find device 5 by hardware id hw-1 and then pick subscription
                // 7, whose device_id is 5, over subscription 6.
                var reporter = new OeStatusReporter(new ServicePersistentData(TempFile()), -1);

                // Result blocks until the report completes; the reply is the listener's ok
                // document.
                var reply = reporter.ReportStatus().Result;

                Assert.True((bool)reply["ok"]);
                var put = http.Requests.Single(r => r.Method == "PUT");
                // The access_token in the query is the LauncherToken getter's value, tok, with an
                // lt-launcher- prefix.
                Assert.StartsWith("/restricted/users/self/devices/7/subscriptions/YOUR_APP_ID/7?access_token=lt-launcher-tok", put.Url);
                // The PUT keeps the subscription's existing AppAbout fields, such as os, and adds
                // the traffic and known-Wi-Fi figures; with fresh persistent data, no Wi-Fi is
                // known yet.
                var about = JObject.Parse(put.Body)["data"]["AppAbout"];
                Assert.Equal("x", (string)about["os"]);
                Assert.Equal(int.MaxValue, (long)about["remaining_traffic"]);
                Assert.Equal(0, (int)about["known_wifi_count"]);
            }
        }
    }
}

namespace Dalrotia.Misc.Tests
{
    using System.Linq;
    using Dalrotia.Acp;
    using Dalrotia.Acp.Messages;
    using Dalrotia.Acp.Messages.JsonApi;
    using Dalrotia.Acp.Resources;
    using Dalrotia.Core;
    using Dalrotia.Messaging;
    using Dalrotia.VPN.Core;
    using Dalrotia.VpnService;

    public class VpnLauncherTests
    {
        [Fact]
        public void QuickActionIsPublishedOverAcpAndTheLaunchersClickRunsIt()
        {
            // The controller reads and toggles this provider's state, so a later Disconnect flips
            // the quick action back.
            var tunnel = new VpnProvider(); // the service's tunnel stand-in
            using (var handler = new ResourceHandler())
            {
                var controller = new LauncherGuiController(tunnel, handler);
                controller.Initialize();
                // Reads the one quick action published at vpn /quickactions. The callback must run
                // before DispatchRequest returns, because actions is read right after it.
                QuickAction Action()
                {
                    CollectionResponse<QuickAction> actions = null;
                    handler.MessageBroker.DispatchRequest<QuickAction>(Request.Create("GET", "vpn", "/quickactions"), r => actions = r);
                    return actions.Payload.Data.Single().Attributes;
                }

                var action = Action();
                Assert.Equal(("Turn on VPN", "POST", "acp://vpn/vpnactions"), (action.Text, action.ActionVerb, action.ActionUri));
                Response clicked = null;
                // The action's payload is sent through JSON and back, as a click from the launcher
                // would arrive, before it is posted to /vpnactions.
                handler.MessageBroker.DispatchRequest(new Request(AcpMessageSerializer.Instance.DeserializeFromJson(
                    Request.Create("POST", "vpn", "/vpnactions", action.ActionPayload).ToJson())), r => clicked = r);
                Assert.Equal(System.Net.HttpStatusCode.Created, clicked.StatusCode);

                Assert.Equal("Turn off VPN", Action().Text);
                CollectionResponse<AppStatus> status = null;
                handler.MessageBroker.DispatchRequest<AppStatus>(Request.Create("GET", "vpn", "/app-statuses"), r => status = r);
                Assert.Equal("Connected to Nearest location", status.Payload.Data.Single().Attributes.Value["text"]);
                tunnel.Disconnect();
                Assert.Equal("Turn on VPN", Action().Text);

                // Stopping the controller removes its quick action from the repository.
                controller.Stop();
                Assert.Empty(handler.QuickActionRepository.ReadAll(null));
            }
        }
    }
}
