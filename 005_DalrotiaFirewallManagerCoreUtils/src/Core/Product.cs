/*
 * Keeps the Firewall Manager's persisted settings and derives product facts from them.
 * ProductSettings loads one JSON file through JavaScriptSerializer into an entity; each Save call
 * applies a change in memory and then rewrites the whole file. A single shared Instance backs
 * ProductInfo, DeviceInfo and Telemetry, so they all see the same in-memory values. Telemetry
 * reads the token, URL and device id from that instance before sending an event and waits briefly
 * for it to complete. HtmlFormater turns an event's title and content into encoded HTML for the
 * event view.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Web.Script.Serialization;
using System.Threading;
using Dalrotia.Common.Mixpanel;
using Dalrotia.Common.Mixpanel.Mixpanel.NET;
using Dalrotia.Common.Mixpanel.Processing;
using Dalrotia.FirewallManager.Core.DataTypes.Entities;
using Dalrotia.FirewallManager.Core.FirewallProduct;

namespace Dalrotia.FirewallManager.Core.FirewallProduct
{
    /// <summary>What the Firewall Manager keeps between runs, saved as JSON.</summary>
    public class ProductSettingsEntity
    {
        /// <summary>
        /// The first value, FeedbackHasNotBeenDisplayed, is the default when nothing is saved.
        /// </summary>
        public enum FeedbackStateMode { FeedbackHasNotBeenDisplayed, FeedbackMakyveChoiceWillShow, FeedbackHasBeenDisplayed }

        public FeedbackStateMode FeedbackState { get; set; }
        public bool IgnoreWelcomeNotification { get; set; }
        /// <summary>
        /// Keyed by the help group number as text, since JSON object keys are strings.
        /// </summary>
        public Dictionary<string, bool> DisplayHelpStates { get; set; } = new Dictionary<string, bool>();
        public string Culture { get; set; }
        public string DeviceId { get; set; }
        /// <summary>
        /// A file without this key keeps "release", because the serializer creates the entity with
        /// this initializer and then sets only the keys present.
        /// </summary>
        public string DeployChannel { get; set; } = "release";
        public string LauncherPipeName { get; set; }
        public string UpdateBridgeUrl { get; set; }
        public string MixpanelToken { get; set; }
        public string MixpanelUrl { get; set; }
    }

    /// <summary>
    /// The settings file settings.json under CommonApplicationData\Dalrotia\FirewallManager, or the
    /// file named by the DALROTIA_FWM_SETTINGS environment variable.
    /// </summary>
    public class ProductSettings
    {
        private static readonly JavaScriptSerializer Serializer = new JavaScriptSerializer();
        private readonly string _path;

        public ProductSettings(string path)
        {
            _path = path;
            // No file gives a default entity. A malformed file throws here; for Instance this
            // surfaces as a TypeInitializationException on first use of the class.
            Entity = File.Exists(path) ? Serializer.Deserialize<ProductSettingsEntity>(File.ReadAllText(path)) : new ProductSettingsEntity();
        }

        /// <summary>
        /// The environment variable, when set, wins over the default path under the common
        /// application data folder.
        /// </summary>
        public static ProductSettings Instance { get; set; } = new ProductSettings(
            Environment.GetEnvironmentVariable("DALROTIA_FWM_SETTINGS")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Dalrotia", "FirewallManager", "settings.json"));

        public ProductSettingsEntity Entity { get; }

        public ProductSettingsEntity.FeedbackStateMode GetFeedbackState() => Entity.FeedbackState;
        public bool SaveFeedbackState(ProductSettingsEntity.FeedbackStateMode state) => Save(() => Entity.FeedbackState = state);
        public bool GetIgnoreWelcomeNotification() => Entity.IgnoreWelcomeNotification;
        public bool SaveIgnoreWelcomeNotification(bool ignore) => Save(() => Entity.IgnoreWelcomeNotification = ignore);
        /// <summary>
        /// Absent groups count as true: group 3 with no entry returns true, and a stored false
        /// returns false.
        /// </summary>
        public bool GetDisplayHelpState(int group) => !Entity.DisplayHelpStates.TryGetValue(group.ToString(), out var state) || state;
        public bool SaveDisplayHelpState(int group, bool state) => Save(() => Entity.DisplayHelpStates[group.ToString()] = state);
        public bool SaveCultureSetting(string culture) => Save(() => Entity.Culture = culture);

        /// <summary>
        /// The change is applied before the write and is not undone on failure, so a false return
        /// means memory and file now differ. The lock serializes saves made through this instance.
        /// </summary>
        internal bool Save(Action change)
        {
            lock (this)
            {
                change();
                try
                {
                    // Creates the settings folder on first save; this and the write both fail into
                    // the false return.
                    Directory.CreateDirectory(Path.GetDirectoryName(_path));
                    File.WriteAllText(_path, Serializer.Serialize(Entity));
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }
    }

    public static class ProductInfo
    {
        /// <summary>
        /// Falls back to this library's own assembly when there is no entry assembly.
        /// </summary>
        public static string CurrentVersion => (Assembly.GetEntryAssembly() ?? typeof(ProductInfo).Assembly).GetName().Version.ToString();
        public static string TempFolderPath => Path.Combine(Path.GetTempPath(), "Dalrotia", "FirewallManager");
        public static string FullUpdateHelperWorkingPath => Path.Combine(TempFolderPath, "UpdateHelper");
        public static string GetDeployChannel() => ProductSettings.Instance.Entity.DeployChannel;
        /// <summary>
        /// Compared case-insensitively, so "Beta" and "BETA" both count.
        /// </summary>
        public static bool IsBeta() => string.Equals(GetDeployChannel(), "beta", StringComparison.OrdinalIgnoreCase);
    }

    public static class DeviceInfo
    {
        /// <summary>A GUID made on first use and kept in the settings.</summary>
        public static string GetDalrotiaDeviceId()
        {
            var settings = ProductSettings.Instance;
            if (string.IsNullOrEmpty(settings.Entity.DeviceId))
            {
                // If this save fails, the new id still serves this run, but a different one is
                // made on the next run.
                settings.Save(() => settings.Entity.DeviceId = Guid.NewGuid().ToString());
            }
            return settings.Entity.DeviceId;
        }
    }
}

namespace Dalrotia.FirewallManager.Core.Utils
{
    /// <summary>
    /// Firewall Manager usage events to Mixpanel, through the common Mixpanel tracker. Events are
    /// sent only with SendMode.OnlyTrueTelemetryServer and a token in the settings; the settings'
    /// MixpanelUrl, when set, replaces Mixpanel's address.
    /// </summary>
    public class Telemetry
    {
        public enum SendMode { OnlyTrueTelemetryServer, TelemetryDisabled }

        public enum EventId
        {
            AddRulePage, DeleteRule, EnableFirewalldebug, IntrusionPrevention, ModifyrulestateDenyOrAllow,
            ProgrammException, RecommendedSettingsSelected, RecommendedSettingsShown
        }

        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Returns false without sending when telemetry is disabled or no token is configured.
        /// Otherwise it sends the event named by eventId, such as "DeleteRule", with the product
        /// version attached, and returns whether the tracker reported completion within 10 seconds.
        /// Completion reported in time does not prove the event was accepted.
        /// </summary>
        public bool SendEventToMixpanel(SendMode mode, EventId eventId, IDictionary<string, object> properties = null)
        {
            var settings = ProductSettings.Instance.Entity;
            if (mode == SendMode.TelemetryDisabled || string.IsNullOrEmpty(settings.MixpanelToken))
            {
                Logger.Debug("Telemetry event {0} not sent ({1})", eventId, mode);
                return false;
            }

            // Folder the tracker is given for events it could not send.
            var storage = Path.Combine(ProductInfo.TempFolderPath, "UnsentEvents");
            using (var tracker = new Factory(settings.MixpanelUrl).CreateTracker(storage, settings.MixpanelToken, DeviceInfo.GetDalrotiaDeviceId(),
                       new Dictionary<string, object> { ["Product Version"] = ProductInfo.CurrentVersion }))
            {
                var done = new ManualResetEventSlim();
                // Subscribed before TrackAsync so a quick completion is not missed.
                tracker.TrackingCompleted += (s, e) => done.Set();
                tracker.EventTrackerEnabled = true;
                tracker.TrackAsync(eventId.ToString(), properties);
                // Returns when tracking completes or 10 seconds pass; the tracker is then disposed
                // either way.
                return done.Wait(TimeSpan.FromSeconds(10));
            }
        }

        /// <summary>
        /// Supplies client options with the configured URL only when one is set; an empty URL keeps
        /// the base factory's options. A malformed URL throws UriFormatException from Create.
        /// </summary>
        private sealed class Factory : MixpanelEventTrackerFactory, IMixpanelClientOptionsFactory
        {
            private readonly string _url;
            public Factory(string url) { _url = url; }
            public override IMixpanelClientOptionsFactory CreateOptionsFactory() => string.IsNullOrEmpty(_url) ? base.CreateOptionsFactory() : this;
            public MixpanelClientOptions Create() => new MixpanelClientOptions { MixpanelUrl = new Uri(_url) };
        }
    }

    /// <summary>The HTML block the event view shows for one event.</summary>
    public static class HtmlFormater
    {
        /// <summary>
        /// Encodes the title and content before inserting them, then turns newlines into
        /// &lt;br/&gt; after encoding so those tags stay markup. The index gives the element id,
        /// e.g. 3 gives "event3".
        /// </summary>
        public static string GetString(EventLogObject item, int itemIndex) =>
            $"<div class=\"event\" id=\"event{itemIndex}\"><h4>{WebUtility.HtmlEncode(item.DescriptionTitel)}</h4>" +
            $"<p>{WebUtility.HtmlEncode(item.DescriptionContent).Replace("\n", "<br/>")}</p></div>";
    }
}
