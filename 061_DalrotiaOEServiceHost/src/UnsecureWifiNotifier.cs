/*
 * Raises a connected_to_unsecure_wifi device event once per Wi-Fi connection, when the machine is
 * on an open Wi-Fi network, the internet monitor reports Connected, and Start has been called. Two
 * sources feed it: Wi-Fi status changes set or clear the unsecure-connection flags, and internet
 * status changes re-check the same condition, so the event fires on whichever of the two arrives
 * last. A flag set on raising and cleared only on Wi-Fi disconnect keeps repeats from firing.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.ServiceProcess;
using Dalrotia.Common.Core.Networking;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;
using EventArgs = System.EventArgs;

namespace Dalrotia.OE.ServiceHost
{
    [Export(typeof(IDeviceEventProducer))]
    public class UnsecureWifiNotifier : IDeviceEventProducer
    {
        private readonly IWifiNetworkMonitor wifiNetworkMonitor;
        private readonly IInternetConnectionMonitor internetConnectionMonitor;

        private bool isConnectedToUnsecureWifi;
        private bool eventRaisedForCurrentWifiConnection;
        private bool started;
        private readonly WinCore.Lazy<ILogger> logger = new WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        [ImportingConstructor]
        public UnsecureWifiNotifier(WinCore.Lazy<IWifiNetworkMonitor> wifiNetworkMonitor, IInternetConnectionMonitor internetConnectionMonitor)
        {
            // If the Wi-Fi monitor cannot be created, the error is logged and swallowed so
            // construction succeeds; neither handler is then subscribed and the notifier never
            // raises.
            try
            {
                this.wifiNetworkMonitor = wifiNetworkMonitor.Value;
                this.wifiNetworkMonitor.StatusChanged += WifiNetworkMonitorOnStatusChanged;

                this.internetConnectionMonitor = internetConnectionMonitor;
                this.internetConnectionMonitor.StatusChanged += InternetConnectionMonitorOnStatusChanged;
            }
            catch (Win32Exception)
            {
                logger.Value.Debug("Initializing Wifi monitor failed. Probably there is no WiFi adapter installed.");
            }
            catch (DllNotFoundException)
            {
                // A missing DLL is tolerated only on server editions; on desktop Windows it is
                // rethrown.
                if (WindowsInfo.OsType == OsType.Desktop)
                    throw;

                logger.Value.Debug("Initializing Wifi monitor failed on Server OS. Probably the Wireless LAN Service is not installed.");
            }
            catch (Exception ex)
            {
                logger.Value.Error(ex, "Initializing Wifi monitor failed unexpectedly.");
            }
        }

        public event EventHandler<DeviceEventCreatedEventArgs> DeviceEventCreated;

        /// <summary>
        /// Start and Stop only gate raising; status changes are still tracked while stopped, and
        /// starting does not raise by itself, the next status change does.
        /// </summary>
        public void Start()
        {
            started = true;
        }

        public void Stop()
        {
            started = false;
        }

        private void InternetConnectionMonitorOnStatusChanged(object sender, EventArgs eventArgs)
        {
            if (ShouldRaiseConnectedToUnsecureWifiEvent())
            {
                RaiseConnectedToUnsecureWifiEvent();
            }
        }

        private bool ShouldRaiseConnectedToUnsecureWifiEvent()
        {
            // E.g. an unsecure network connects while the internet is still Disconnected: false
            // here; when the internet later turns Connected, the internet handler re-checks, gets
            // true, and raises.
            return started &&
                   isConnectedToUnsecureWifi &&
                   internetConnectionMonitor.LastKnownStatus == InternetConnectionStatus.Connected &&
                   !eventRaisedForCurrentWifiConnection;
        }

        private void WifiNetworkMonitorOnStatusChanged(object sender, WifiConnectionEventArgs wifiConnectionEventArgs)
        {
            if (wifiConnectionEventArgs.Status == WifiConnectionStatus.Connected &&
                wifiConnectionEventArgs.SecurityMode == WifiConnectionSecurityMode.Unsecure)
            {
                ConnectedToUnsecureWifiNetwork();
            }
            else if (wifiConnectionEventArgs.Status == WifiConnectionStatus.Disconnected)
            {
                DisconnectedFromWifi();
            }
        }

        private void DisconnectedFromWifi()
        {
            logger.Value.Debug("Disconnected from a WiFi!");
            // Clearing both flags rearms the one-time event for the next unsecure connection.
            isConnectedToUnsecureWifi = false;
            eventRaisedForCurrentWifiConnection = false;
        }

        private void ConnectedToUnsecureWifiNetwork()
        {
            isConnectedToUnsecureWifi = true;
            logger.Value.Debug("Connected to an unsecure WiFi!");

            if (ShouldRaiseConnectedToUnsecureWifiEvent())
            {
                RaiseConnectedToUnsecureWifiEvent();
            }
        }

        private void RaiseConnectedToUnsecureWifiEvent()
        {
            // Set before invoking; it suppresses further raises until DisconnectedFromWifi clears
            // it.
            eventRaisedForCurrentWifiConnection = true;

            DeviceEventCreated.SafeInvoke(this, new DeviceEventCreatedEventArgs("connected_to_unsecure_wifi"));
        }
    }
}
