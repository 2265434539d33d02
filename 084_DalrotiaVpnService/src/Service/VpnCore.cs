/*
 * Defines the VPN core's contracts and data: connection and reported states, the provider, the
 * Wi-Fi monitors and their event data, and a few shared helpers. KnownWifis is the only type here
 * with logic: it keeps one entry per SSID, creates it on the first Trust, Untrust or connection
 * time, and counts entries by last connection. Catch.All and Log send failures to Serilog as
 * warnings instead of throwing, and EventArgs<T> carries the single value for events such as
 * IVpnProvider.StatusChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dalrotia.VPN.Core
{
    public interface ICommunicationChannel
    {
        void SendMessage(string message);
    }

    /// <summary>
    /// The four members match VpnState's first four in name and order, so equal names have equal
    /// numbers; Connected is 2 in both, and VpnState adds Error as 4.
    /// </summary>
    public enum ConnectionState { Disconnected, Connecting, Connected, Disconnecting }

    /// <summary>The VPN state as the client reports it to the launcher and the OE.</summary>
    public enum VpnState { Disconnected, Connecting, Connected, Disconnecting, Error }

    public class Region
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public class Status
    {
        /// <summary>
        /// A change is reported as the pair of states before and after it.
        /// </summary>
        public ConnectionState OldState { get; set; }
        public ConnectionState NewState { get; set; }
    }

    public interface IVpnProvider
    {
        event EventHandler<Dalrotia.Core.EventArgs<Status>> StatusChanged;
        Region ConnectedRegion { get; }
        void ConnectToLastSelectedRegion(bool userTriggered);
        void Disconnect();
    }

    /// <summary>Keys of the values the VPN client publishes through the DiContainer.</summary>
    public static class ACPFields
    {
        public const string State = "State";
        public const string ServerName = "ServerName";
        public const string ParamUsageBasedBilling = "ParamUsageBasedBilling";
        public const string ParamUsageBasedBillingUsage = "ParamUsageBasedBillingUsage";
    }

    public static class VpnEventTrackingNames
    {
        public const string ConnectedToTrustedWifiNetwork = "Connected To Trusted WiFi";
        public const string ConnectedToUnsecureNetwork = "Connected To Unsecure WiFi";
        public const string ConnectedToUntrustedWifiNetwork = "Connected To Untrusted WiFi";
    }

    public enum TrustMode { Unknown, Trusted, Untrusted }

    /// <summary>Indexes of the periods GetConnectedWifis counts over.</summary>
    public enum KnownWifiTimeIndex : uint { LastDay, LastWeek, LastMonth }

    /// <summary>The Wi-Fi networks this machine has used, with their trust and last connection.</summary>
    public class KnownWifis : List<KnownWifis.WiFiData>
    {
        /// <summary>
        /// Until set, TrustMode is Unknown, the enum's 0, and LastConnected is DateTime.MinValue,
        /// so such an entry counts in ConnectedSince for no real period.
        /// </summary>
        public class WiFiData
        {
            public string Ssid { get; set; }
            public TrustMode TrustMode { get; set; }
            public DateTime LastConnected { get; set; }
        }

        /// <summary>
        /// Creates the entry if it is missing; Trust and Untrust overwrite each other, and the last
        /// call wins.
        /// </summary>
        public void Trust(string ssid) => GetOrAdd(ssid).TrustMode = TrustMode.Trusted;

        public void Untrust(string ssid) => GetOrAdd(ssid).TrustMode = TrustMode.Untrusted;

        /// <summary>
        /// Overwrites LastConnected with whatever time is given, even one earlier than the stored
        /// time.
        /// </summary>
        public void UpdateConnectionTime(string ssid, DateTime time) => GetOrAdd(ssid).LastConnected = time;

        /// <summary>Networks connected within the period, counted back from now.</summary>
        public int ConnectedSince(DateTime since) => this.Count(w => w.LastConnected >= since);

        /// <summary>
        /// Matches by exact, case-sensitive SSID equality, so "Home" and "home" are kept as
        /// separate entries.
        /// </summary>
        private WiFiData GetOrAdd(string ssid)
        {
            var wifi = Find(w => w.Ssid == ssid);
            if (wifi == null)
            {
                // The new entry is added and then returned, so the caller's assignment changes the
                // stored object.
                Add(wifi = new WiFiData { Ssid = ssid });
            }
            return wifi;
        }
    }

    public interface IServicePersistentData
    {
        KnownWifis KnownWiFis { get; set; }
        List<string> TrustedWifis { get; }
        /// <summary>
        /// Takes a uint, and KnownWifiTimeIndex is uint-based, so its members cast to 0, 1 and 2.
        /// </summary>
        int GetConnectedWifis(uint timeIndex);
    }

    public enum WifiConnectionStatus { Connected, Disconnected }

    public enum WifiConnectionSecurityMode { Open, Wep, Wpa, Wpa2, Wpa3 }

    public class WifiConnectionEventArgs : EventArgs
    {
        public string Ssid { get; set; }
        public WifiConnectionStatus Status { get; set; }
        public WifiConnectionSecurityMode SecurityMode { get; set; }
    }

    public interface IWifiNetworkMonitor
    {
        event EventHandler<WifiConnectionEventArgs> StatusChanged;
    }

    public interface IUnsecureWifiNetworkMonitor
    {
        event EventHandler<WifiConnectionEventArgs> UnsecureWifiNetworkConnected;
        event EventHandler<WifiConnectionEventArgs> UnknownWifiNetworkConnected;
        event EventHandler<WifiConnectionEventArgs> WifiNetworkDisconnected;
        void TrustConnectedWifiNetwork();
        void UntrustConnectedWifiNetwork();
        bool IsKnownWifi(string ssid);
    }
}

namespace Dalrotia.Core
{
    public class EventArgs<T> : EventArgs
    {
        public EventArgs(T value) { Value = value; }
        public T Value { get; }
    }

    /// <summary>The service log, written through Serilog.</summary>
    public static class Log
    {
        public static void Information(string message) => Serilog.Log.Information(message);
        /// <summary>
        /// Passes the exception together with its Message, which Serilog uses as the message
        /// template.
        /// </summary>
        public static void Warning(Exception exception) => Serilog.Log.Warning(exception, exception.Message);
    }

    public static class Catch
    {
        /// <summary>Runs the action; an exception is logged, not thrown.</summary>
        public static void All(Action action)
        {
            try
            {
                // Exceptions of every type end here, so the caller can't tell whether the action
                // ran to completion.
                action();
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }
        }
    }

    /// <summary>
    /// Subtracts the Unix epoch, built with an unspecified Kind, so the Kind of time is ignored;
    /// the cast truncates toward zero, e.g. 90.9 seconds gives 90, and earlier times give negative
    /// values.
    /// </summary>
    public static class DateTimeExtensions
    {
        /// <summary>Whole seconds since 1970-01-01, of the time as given.</summary>
        public static long ToUnixTimeStamp(this DateTime time) => (long)(time - new DateTime(1970, 1, 1)).TotalSeconds;
    }
}

namespace Dalrotia.VPN.Acp
{
    /// <summary>The VPN's quick action in the launcher; Action runs when the user clicks it.</summary>
    public class VpnQuickAction
    {
        public string Id { get; set; }
        public string Tag { get; set; }
        public string Text { get; set; }
        public bool Enabled { get; set; }
        /// <summary>
        /// QuickActionHandler.Execute invokes it with null, and only while Enabled is true.
        /// </summary>
        public Action<object> Action { get; set; }
    }
}
