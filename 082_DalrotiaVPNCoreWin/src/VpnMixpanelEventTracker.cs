/*
 * Defines the analytics event names and property keys the VPN client reports, and lazily builds
 * one shared Mixpanel tracker. The tracker is stamped at build time with common properties read
 * from ProductSettings and from getters registered in DiContainer, and Instance withholds it
 * whenever the product-improvement setting is off.
 */
using Dalrotia.Common.Mixpanel;
using System.Collections.Generic;

namespace Dalrotia.VPN.Core.Win
{
    /// <summary>
    /// Event names as sent to the tracker; each getter returns a fixed literal.
    /// </summary>
    public static class VpnTrackingEvents
    {
        public static string Connect
        {
            get { return "Connect"; }
        }

        public static string Disconnect
        {
            get { return "Disconnect"; }
        }

        public static string ConnectionError
        {
            get { return "Connection Error"; }
        }

        public static string TrafficLimitReached
        {
            get { return "Traffic Limit Reached"; }
        }

        public static string RegistrationClicked
        {
            get { return "Registration Clicked"; }
        }

        public static string UpgradeClicked
        {
            get { return "Upgrade Clicked"; }
        }

        public static string LicenseChanged
        {
            get { return "License Changed"; }
        }

        public static string RemoteFeaturesChanged
        {
            get { return "Features Changed"; }
        }

        public static string OpenDashboardClicked
        {
            get { return "OpenDashboard Clicked"; }
        }

        public static string EducationMessageClicked
        {
            get { return "EducationMessage Clicked"; }
        }

        public static string Reconnect
        {
            get { return "Reconnect"; }
        }

        public static string NotificationShown
        {
            get { return "Notification Shown"; }
        }

        public static string NotificationButtonClicked
        {
            get { return "Notification Button Clicked"; }
        }
        public static string TapDriverError
        {
            get { return "TAP Driver Error"; }
        }

        public static string GuiOpened
        {
            get { return "Gui Opened"; }
        }

        public static string FtuLikes
        {
            get { return "Ftu Likes"; }
        }

        public static string Autoconnect
        {
            get { return "Autoconnect"; }
        }

        public static string Ping
        {
            get { return "Ping"; }
        }

        public static string MalwareProtectionChanged
        {
            get { return "Malware Protection Changed"; }
        }

        public static string AdBlockingChanged
        {
            get { return "Ad Blocking Changed"; }
        }
    }

    /// <summary>
    /// Property keys and values used with the events above.
    /// </summary>
    public static class VpnTrackingEventProperties
    {
        public static string FtuPrivacy => "Privacy";

        public static string FtuTravel => "Travel";

        public static string FtuWiFi => "WiFi";
        public static string ActionId => "Action Id";
        public static string NotificationIdProperty => "Notification Id";
    }

    public static class VpnMixpanelEventTracker
    {
        /// <summary>
        /// Cached tracker; null until first built and reset to null whenever Instance is read while
        /// the product-improvement setting is off.
        /// </summary>
        private static IEventTracker instance;
        public static IEventTracker Instance
        {
            get
            {
                // Callers must null-check Instance; dropping the cache here makes the next read
                // with the setting on build a fresh tracker with current common properties.
                if (!ProductSettings.ProductImprovement)
                {
                    instance = null;
                    return null;
                }

                return ForceInstance;
            }
            // Lets internal code replace the cached tracker; Instance still returns null while the
            // setting is off.
            internal set { instance = value; }
        }

        /// <summary>
        /// Skips the setting check, so it builds and caches a tracker even when product improvement
        /// is off.
        /// </summary>
        public static IEventTracker ForceInstance => instance ?? (instance = BuildMixpanelEventTracker());

        /// <summary>
        /// A new dictionary on each read, so the values reflect the moment of reading. License Type
        /// is null and Subscription is "False" when no getter is registered under those keys in
        /// DiContainer.
        /// </summary>
        private static IDictionary<string, object> CommonProperties => new Dictionary<string, object>
        {
            ["VPN Language"] = ProductSettings.ProductLanguage,
            ["VPN Version"] = ProductSettings.ProductVersion.ToString(),
            ["VPN Client"] = "WinDesktop",
            ["OS"] = "Windows",
            ["OS Version"] = Common.Core.WindowsInfo.VersionNumber().ToString(),
            ["Product Version"] = ProductSettings.ProductVersion.ToString(),
            ["License Type"] = DiContainer.GetValue<string>("LicenseType"),
            ["Subscription"] = DiContainer.GetValue<bool>("LicenseSubscription").ToString(),
            ["Client Language"] = ProductSettings.ProductLanguage,
            ["Download Source"] = ProductSettings.DownloadSource,
            ["Bundle ID"] = ProductSettings.BundleId
        };

        private static MixpanelEventTracker BuildMixpanelEventTracker()
        {
            var eventProperties = new Dictionary<string, object>();
            // Properties are copied once, so later license or language changes are not seen until
            // the tracker is rebuilt.
            Append(eventProperties, CommonProperties);

            // Each build creates its own availability monitor.
            var eventTracker = new MixpanelEventTracker(ProductSettings.MixPanelToken,
                GeneratedDeviceInfo.GetTrackingId(), new MixpanelAvailabilityMonitor(), eventProperties)
            { EventTrackerEnabled = true };
            return eventTracker;
        }

        private static void Append(IDictionary<string, object> first, IDictionary<string, object> second)
        {
            foreach (var entry in second)
            {
                // Add throws on a duplicate key; it cannot collide here because first starts
                // empty.
                first.Add(entry.Key, entry.Value);
            }
        }
    }
}
