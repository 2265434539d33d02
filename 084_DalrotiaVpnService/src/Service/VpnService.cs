using System;
using System.Collections.Generic;
using System.IO;
using System.Net.NetworkInformation;
using System.ServiceProcess;
using System.Threading.Tasks;
using Dalrotia.Core;
using Dalrotia.Core.Networking;
using Dalrotia.Messaging;
using Dalrotia.VPN.Core;
using Dalrotia.VPN.Core.Win;
using Newtonsoft.Json;

namespace Dalrotia.VpnService
{
    /// <summary>
    /// The VPN Windows service: on start it sets up the settings, then creates the daily OE status
    /// reporter, the unsecure Wi-Fi monitor and the launcher quick action.
    /// </summary>
    public class VpnService : ServiceBase
    {
        internal static readonly string DataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Dalrotia", "VPN");
        private OeStatusReporter _statusReporter;
        private UnsecureWifiNetworkMonitor _wifiMonitor;
        private LauncherGuiController _launcherGuiController;
        private ResourceHandler _resourceHandler;

        public VpnService()
        {
            ServiceName = "DalrotiaVpnService";
        }

        public static void Main()
        {
            Run(new VpnService());
        }

        protected override void OnStart(string[] args)
        {
            var storage = new XmlFileStorage(Path.Combine(DataFolder, "settings.xml"));
            DiContainer.SetInstance<IXmlStorage>(storage);
            DiContainer.SetGetter("OeApiUrl", () => storage.Get("OeApiUrl"));
            DiContainer.SetGetter("DeviceId", GeneratedDeviceInfo.GetDeviceId);

            var persistentData = new ServicePersistentData(Path.Combine(DataFolder, "wifis.json"));
            _statusReporter = new OeStatusReporter(persistentData, 60000);
            _wifiMonitor = new UnsecureWifiNetworkMonitor(new WifiNetworkMonitor(), new InternetConnectionMonitor(), persistentData);
            _resourceHandler = new ResourceHandler();
            _resourceHandler.ConnectToLauncher();
            _launcherGuiController = new LauncherGuiController(new VpnProvider(), _resourceHandler);
            _launcherGuiController.Initialize();
        }

        protected override void OnStop()
        {
            _launcherGuiController?.Stop();
            _resourceHandler?.Dispose();
            _wifiMonitor?.Dispose();
            _statusReporter?.Dispose();
        }
    }

    /// <summary>The service's Wi-Fi knowledge, kept as JSON in one file.</summary>
    public class ServicePersistentData : IServicePersistentData
    {
        private readonly string _path;

        public ServicePersistentData(string path)
        {
            _path = path;
        }

        public KnownWifis KnownWiFis
        {
            get => File.Exists(_path) ? JsonConvert.DeserializeObject<KnownWifis>(File.ReadAllText(_path)) : null;
            set
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_path));
                File.WriteAllText(_path, JsonConvert.SerializeObject(value));
            }
        }

        /// <summary>SSIDs an administrator marks trusted in the settings, comma separated.</summary>
        public List<string> TrustedWifis =>
            new List<string>((DiContainer.Resolve<IXmlStorage>()?.Get("TrustedWifis") ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));

        public int GetConnectedWifis(uint timeIndex)
        {
            var days = timeIndex == (uint)KnownWifiTimeIndex.LastDay ? 1 : timeIndex == (uint)KnownWifiTimeIndex.LastWeek ? 7 : 30;
            return KnownWiFis?.ConnectedSince(DateTime.Now.AddDays(-days)) ?? 0;
        }
    }

    /// <summary>Online when the machine has a working network interface.</summary>
    public class InternetConnectionMonitor : IInternetConnectionMonitor
    {
        public event EventHandler StatusChanged;

        public InternetConnectionStatus LastKnownStatus { get; private set; }

        public void InitializeAsync()
        {
            Task.Run(() =>
            {
                var status = NetworkInterface.GetIsNetworkAvailable() ? InternetConnectionStatus.Connected : InternetConnectionStatus.Disconnected;
                if (status == LastKnownStatus) return;
                LastKnownStatus = status;
                StatusChanged?.Invoke(this, EventArgs.Empty);
            });
        }
    }

    /// <summary>Stand-in for the Windows WLAN notifications: no Wi-Fi events on this host.</summary>
    public class WifiNetworkMonitor : IWifiNetworkMonitor
    {
        public event EventHandler<WifiConnectionEventArgs> StatusChanged;
    }

    /// <summary>
    /// Stand-in for the OpenVPN tunnel (the VPN engine is not in the repo): a connect request connects to the last
    /// selected region at once, a disconnect request disconnects; each step is reported as a status change, and the
    /// state, server and connect time are published where the status reporter reads them.
    /// </summary>
    public class VpnProvider : IVpnProvider
    {
        private ConnectionState _state = ConnectionState.Disconnected;

        public VpnProvider()
        {
            // ConnectionState's members are VpnState's first four, in the same order.
            DiContainer.SetGetter(ACPFields.State, () => (VpnState)_state);
            DiContainer.SetGetter(ACPFields.ServerName, () => ConnectedRegion?.Name);
        }

        public event EventHandler<EventArgs<Status>> StatusChanged;

        /// <summary>The region a connect goes to; the tunnel's own region choice is not here, so it is the nearest.</summary>
        public Region LastSelectedRegion { get; } = new Region { Id = "nearest", Name = "Nearest location" };

        public Region ConnectedRegion { get; private set; }

        public void ConnectToLastSelectedRegion(bool userTriggered)
        {
            if (_state != ConnectionState.Disconnected) return;
            Serilog.Log.Information("VPN connect requested (by the user: {0}), region {1}.", userTriggered, LastSelectedRegion.Name);
            Change(ConnectionState.Connecting);
            ConnectedRegion = LastSelectedRegion;
            ProductSettings.LastConnect = DateTime.Now;
            Change(ConnectionState.Connected);
        }

        public void Disconnect()
        {
            if (_state != ConnectionState.Connected) return;
            Serilog.Log.Information("VPN disconnect requested.");
            Change(ConnectionState.Disconnecting);
            ConnectedRegion = null;
            Change(ConnectionState.Disconnected);
        }

        private void Change(ConnectionState state)
        {
            var status = new Status { OldState = _state, NewState = state };
            _state = state;
            StatusChanged?.Invoke(this, new EventArgs<Status>(status));
        }
    }
}
