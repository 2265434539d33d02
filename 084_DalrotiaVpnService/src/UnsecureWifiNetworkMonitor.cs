/*
 * Watches Wi-Fi status changes and, for each connection to a network not marked trusted, waits for
 * internet access and then raises one of two events depending on whether the network is open or
 * secured. On connect the SSID's connection time is stored, trusted networks are only tracked, and
 * other networks become the remembered connection that TrustConnectedWifiNetwork and
 * UntrustConnectedWifiNetwork act on. If internet is not yet up, a timer calls InitializeAsync on
 * the internet monitor repeatedly while a StatusChanged subscription waits for Connected. Both end
 * on success, on disconnect, or after the maximum check time. Known and trusted networks are
 * re-read from persistent data on each lookup.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Dalrotia.Core;
using Dalrotia.Core.Networking;
using Dalrotia.VPN.Core;
using Dalrotia.VPN.Core.Win;

namespace Dalrotia.VpnService
{
    /// <summary>
    /// Helper class for checking if we are connected to an unsecure Wifi network - e.g. an open wifi connection.
    /// </summary>
    public sealed class UnsecureWifiNetworkMonitor : IDisposable, IUnsecureWifiNetworkMonitor
    {
        private readonly IWifiNetworkMonitor wifiNetworkMonitor;
        private readonly IInternetConnectionMonitor internetConnectionMonitor;
        private readonly object threadLock;
        private readonly IServicePersistentData persistentData;
        /// <summary>
        /// Timer that repeatedly probes internet access while a connection waits for it;
        /// SetupLastInternetCheckNoLock replaces it and StopInternetCheck disposes it, both under
        /// threadLock.
        /// </summary>
        private Timer lastInternetCheck;
        /// <summary>
        /// Start of the current wait, as returned by ToUnixTimeStamp; CheckInternetAccessNoLock
        /// multiplies it by 1000 to compare it with the millisecond limit.
        /// </summary>
        private long lastInternetCheckTimeStamp;
        /// <summary>
        /// Last connection event for a network that was not trusted when it connected; trusted
        /// connections do not overwrite it, so the trust methods and the raised events use it.
        /// </summary>
        private WifiConnectionEventArgs lastWifiConnectionEventArgs;

        internal UnsecureWifiNetworkMonitor(IWifiNetworkMonitor wifiNetworkMonitor, IInternetConnectionMonitor internetConnectionMonitor,
            IServicePersistentData persistentData)
        {
            this.wifiNetworkMonitor = wifiNetworkMonitor;

            this.internetConnectionMonitor = internetConnectionMonitor;
            this.threadLock = new object();
            this.persistentData = persistentData;
            // Every connect and disconnect reported by the Wi-Fi monitor drives the rest of the
            // class through this handler.
            this.wifiNetworkMonitor.StatusChanged += wifiStatusChanged;
        }

        /// <summary>
        /// The event indicating that connection to an insecure Wifi was detected
        /// </summary>
        public event EventHandler<WifiConnectionEventArgs> UnsecureWifiNetworkConnected;

        /// <summary>
        /// The event indicating that connection to an WiFi network that is not present in our know WiFis was detected
        /// </summary>
        public event EventHandler<WifiConnectionEventArgs> UnknownWifiNetworkConnected;

        /// <summary>
        /// The event indicating that the disconnection from an (insecure) Wifi was detected
        /// </summary>
        public event EventHandler<WifiConnectionEventArgs> WifiNetworkDisconnected;

        /// <summary>
        /// Period between internet probes, 5 seconds by default; it is read only when a new timer
        /// is created.
        /// </summary>
        internal static long InternetCheckIntervalInMiliseconds
        {
            get;
            set;
        } = 5000;

        /// <summary>
        /// Length of the probing window, 300000 ms or 5 minutes, after which probing stops if
        /// internet never came up.
        /// </summary>
        internal static long InternetCheckMaxCheckTimeInMiliseconds
        {
            get;
            set;
        } = 300000;

        /// <summary>
        /// Trusts the Wifi network we are currently connected to
        /// </summary>
        public void TrustConnectedWifiNetwork()
        {
            // Acts on the remembered untrusted connection; with none yet or an empty SSID nothing
            // is saved.
            if (!string.IsNullOrEmpty(this.lastWifiConnectionEventArgs?.Ssid))
            {
                Dalrotia.Core.Log.Information($"Trust connected wifi network called for {this.lastWifiConnectionEventArgs?.Ssid}");
                var knownWifis = this.GetKnownWiFis();
                knownWifis.Trust(this.lastWifiConnectionEventArgs?.Ssid);
                this.SaveKnownWiFis(knownWifis);
            }
        }

        /// <summary>
        /// Untrusts the Wifi network we are currently connected to
        /// </summary>
        public void UntrustConnectedWifiNetwork()
        {
            if (!string.IsNullOrEmpty(this.lastWifiConnectionEventArgs?.Ssid))
            {
                Dalrotia.Core.Log.Information($"Untrust wifi network called for {this.lastWifiConnectionEventArgs?.Ssid}");
                var knownWifis = this.GetKnownWiFis();
                knownWifis.Untrust(this.lastWifiConnectionEventArgs?.Ssid);
                this.SaveKnownWiFis(knownWifis);
            }
        }

        /// <summary>
        /// Checks if the Wifi network is in the list of Wifis that we know
        /// </summary>
        /// <param name="ssid">The SSID</param>
        public bool IsKnownWifi(string ssid)
        {
            return FindWifi(ssid) != null;
        }

        /// <summary>
        /// Find a Wifi entry in the list of Wifis that we know
        /// </summary>
        /// <param name="ssid">The SSID</param>
        public KnownWifis.WiFiData FindWifi(string ssid) => GetKnownWiFis()?.Find(d => d.Ssid == ssid);

        /// <summary>
        /// Returns the stored KnownWifis, or a new one when none is stored, with every SSID of the
        /// TrustedWifis list marked trusted; the result is not written back here, only by callers
        /// that save it.
        /// </summary>
        private KnownWifis GetKnownWiFis()
        {
            var trustedWifis = persistentData.TrustedWifis ?? new List<string>();
            var knownWifis = persistentData.KnownWiFis ?? new KnownWifis();
            if (trustedWifis.Count != 0)
            {
                foreach (var ssid in trustedWifis)
                    knownWifis.Trust(ssid);
            }
            return knownWifis;
        }

        private void SaveKnownWiFis(KnownWifis data) => persistentData.KnownWiFis = data;

        /// <summary>
        /// True only when the SSID has an entry whose TrustMode is Trusted; unknown SSIDs and other
        /// modes count as untrusted.
        /// </summary>
        private bool IsTrustedWifi(string ssid)
        {
            var wifi = FindWifi(ssid);
            return wifi != null && wifi.TrustMode == TrustMode.Trusted;
        }

        private void wifiStatusChanged(object sender, WifiConnectionEventArgs e)
        {
            if (e.Status == WifiConnectionStatus.Connected)
            {
                // Recorded for every connect, trusted or not, before the trust check.
                UpdateConnectionTime(e.Ssid);
                if (IsTrustedWifi(e.Ssid))
                {
                    Dalrotia.Core.Log.Information($"New wifi SSID = {this.lastWifiConnectionEventArgs?.Ssid}");
                    VpnMixpanelEventTracker.Instance?.TrackAsync(VpnEventTrackingNames.ConnectedToTrustedWifiNetwork);
                    return;
                }

                // Stored before the internet check so that the events raised later carry this
                // connection.
                this.lastWifiConnectionEventArgs = e;
                CheckInternetAccess();
            }
            else
            {
                // Any status other than Connected is treated as a disconnect, so pending probing
                // stops before listeners are told.
                StopInternetCheck();

                EventHandler<WifiConnectionEventArgs> handler = this.WifiNetworkDisconnected;
                if (handler != null)
                    handler(this, e);
            }
        }

        private void UpdateConnectionTime(string ssid)
        {
            // Uses the stored list directly, without merging TrustedWifis as GetKnownWiFis does.
            var knownWifis = this.persistentData.KnownWiFis ?? new KnownWifis();
            knownWifis.UpdateConnectionTime(ssid, DateTime.Now);
            this.SaveKnownWiFis(knownWifis);
        }

        private void CheckInternetAccessNoLock(Object stateInfo)
        {
            // Example: a wait that started at stamp 1000 keeps probing while 1000*1000 + 300000 >=
            // now*1000, that is until stamp 1300; after that the check is stopped.
            if (this.lastInternetCheckTimeStamp * 1000 + InternetCheckMaxCheckTimeInMiliseconds >= DateTime.Now.ToUnixTimeStamp() * 1000)
            {
                // Not awaited; a result reaches this class only through the StatusChanged
                // subscription made in CheckInternetAccess.
                this.internetConnectionMonitor.InitializeAsync();
                return;
            }
            System.Diagnostics.Trace.TraceInformation($"CheckInternetAccessNoLock: Enumerating network connections");
            StopInternetCheck();
        }

        private void StopInternetCheck()
        {
            lock (this.threadLock)
            {
                // The field is not cleared after disposal, so a later call disposes the same timer
                // again and removes a handler that may no longer be attached; Timer.Dispose and
                // event removal both tolerate repeats.
                if (this.lastInternetCheck != null)
                {
                    this.lastInternetCheck.Dispose();
                    this.internetConnectionMonitor.StatusChanged -= this.OnInternetStatusChangedHandler;
                }
            }
        }

        private void LogConnectionWithConnectedInternetNoLock()
        {
            // Open networks raise UnsecureWifiNetworkConnected; every other security mode raises
            // UnknownWifiNetworkConnected.
            if (this.lastWifiConnectionEventArgs.SecurityMode == WifiConnectionSecurityMode.Open)
            {
                VpnMixpanelEventTracker.Instance?.TrackAsync(VpnEventTrackingNames.ConnectedToUnsecureNetwork);
                EventHandler<WifiConnectionEventArgs> handler = this.UnsecureWifiNetworkConnected;
                if (handler != null)
                    handler(this, this.lastWifiConnectionEventArgs);
            }
            else
            {
                VpnMixpanelEventTracker.Instance?.TrackAsync(VpnEventTrackingNames.ConnectedToUntrustedWifiNetwork);
                EventHandler<WifiConnectionEventArgs> handler = this.UnknownWifiNetworkConnected;
                if (handler != null)
                    handler(this, this.lastWifiConnectionEventArgs);
            }
        }

        private void SetupLastInternetCheckNoLock()
        {
            lock (this.threadLock)
            {
                if (this.lastInternetCheck != null)
                {
                    this.lastInternetCheck.Dispose();
                }

                // A due time of 0 makes the first probe run at once on a thread-pool thread, then
                // again every InternetCheckIntervalInMiliseconds.
                this.lastInternetCheck = new Timer(InternetCheckDoWork, null, 0, InternetCheckIntervalInMiliseconds);
            }
        }

        /// <summary>
        /// Each read creates a new delegate bound to CheckInternetAccessNoLock.
        /// </summary>
        private TimerCallback InternetCheckDoWork => new TimerCallback(this.CheckInternetAccessNoLock);

        private void CheckInternetAccess()
        {
            // When internet is already up, the events are raised immediately and no timer or
            // subscription is set up.
            if (this.internetConnectionMonitor.LastKnownStatus == InternetConnectionStatus.Connected)
            {
                OnInternetStatusChangedHandler(null, EventArgs.Empty);
                return;
            }

            // The subscription comes before the timer so that a status change caused by the
            // timer's first InitializeAsync is not missed. The time stamp is set before the timer
            // because its immediate first tick compares against it and would otherwise stop at
            // once.
            this.internetConnectionMonitor.StatusChanged += this.OnInternetStatusChangedHandler;
            this.lastInternetCheckTimeStamp = DateTime.Now.ToUnixTimeStamp();

            SetupLastInternetCheckNoLock();
        }

        /// <summary>
        /// Also called directly with a null sender; it ignores every status other than Connected
        /// and leaves the timer running.
        /// </summary>
        private void OnInternetStatusChangedHandler(object sender, EventArgs e)
        {
            if (this.internetConnectionMonitor.LastKnownStatus == InternetConnectionStatus.Connected)
            {
                System.Diagnostics.Trace.TraceInformation("Connected to internet");
                LogConnectionWithConnectedInternetNoLock();
                StopInternetCheck();
            }
        }

        /// <summary>
        /// Disposes the UnsecureWifiNetworkMonitor and its unmanaged resources
        /// </summary>
        public void Dispose()
        {
            // Disposes only the timer, without taking threadLock or removing event subscriptions.
            if (this.lastInternetCheck != null)
            {
                this.lastInternetCheck.Dispose();
            }
        }
    }
}
