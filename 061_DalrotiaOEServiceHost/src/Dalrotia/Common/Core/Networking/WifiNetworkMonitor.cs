// The Wi-Fi connection monitor of Dalrotia.Common.Core (not in the first commit), as the service
// host calls it. The Windows WLAN notifications it listens to are a host service: here it is a plain stand-in that
// raises no Wi-Fi events.
using System;

namespace Dalrotia.Common.Core.Networking
{
    public enum WifiConnectionStatus
    {
        Connected,
        Disconnected
    }

    public enum WifiConnectionSecurityMode
    {
        Secure,
        Unsecure
    }

    public class WifiConnectionEventArgs : EventArgs
    {
        public WifiConnectionEventArgs(WifiConnectionStatus status, WifiConnectionSecurityMode securityMode)
        {
            Status = status;
            SecurityMode = securityMode;
        }

        public WifiConnectionStatus Status { get; }

        public WifiConnectionSecurityMode SecurityMode { get; }
    }

    public interface IWifiNetworkMonitor
    {
        event EventHandler<WifiConnectionEventArgs> StatusChanged;
    }

    /// <summary>Stand-in for the WLAN API notifications: this host has no Wi-Fi events to report.</summary>
    public class WifiNetworkMonitor : IWifiNetworkMonitor
    {
        public event EventHandler<WifiConnectionEventArgs> StatusChanged
        {
            add { }
            remove { }
        }
    }
}
