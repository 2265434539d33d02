/*
 * Declares the data contracts exchanged with the backend and the launcher: quick actions, app
 * status sections, apps, licences, the device record with its hardware details, and the launcher's
 * views of apps and licences. Each serialized member names its JSON key in a DataMember attribute.
 * Under DataContract rules, members without the attribute, such as App.Id or AppStatus.Value, stay
 * out of the payload. AppStatus keeps its value as raw JSON and offers a string map view of it.
 * LicenseBase parses its text expiry date on demand, and Device.Clone returns a copy with its own
 * OthersData.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;
using Dalrotia.Acp.Common;
using Dalrotia.Acp.Resources.ConnectServices;
using ServiceStack.Text;

namespace Dalrotia.Acp.Resources
{
    /// <summary>A button a product offers in the launcher: pressing it sends ActionVerb to ActionUri with ActionPayload.</summary>
    [DataContract]
    public class QuickAction
    {
        [DataMember(Name = "text")]
        public string Text { get; set; }

        [DataMember(Name = "tag")]
        public string Tag { get; set; }

        [DataMember(Name = "order")]
        public int Order { get; set; }

        [DataMember(Name = "enabled")]
        public bool Enabled { get; set; }

        [DataMember(Name = "action_verb")]
        public string ActionVerb { get; set; }

        [DataMember(Name = "action_uri")]
        public string ActionUri { get; set; }

        /// <summary>
        /// The payload is a ServiceStack JsonObject, a string map, so no type here fixes its shape.
        /// </summary>
        [DataMember(Name = "action_payload")]
        public JsonObject ActionPayload { get; set; }
    }

    /// <summary>
    /// One section of an app's status (e.g. "app_state"); its value is a JSON object that travels as
    /// it is. Value reads that object as name/text pairs and writes it back from them.
    /// </summary>
    [DataContract]
    public class AppStatus
    {
        [DataMember(Name = "section")]
        public string Section { get; set; }

        /// <summary>
        /// The section value stays as JSON text in Data. Value here, and the views in subclasses,
        /// parse it again on each read.
        /// </summary>
        [DataMember(Name = "value")]
        public JsonObjectWrapper RawValue { get; set; }

        public Dictionary<string, string> Value
        {
            get
            {
                // Each read builds a new dictionary, so adding to the result leaves RawValue
                // unchanged; assign Value to store a change. A missing or empty value gives an
                // empty dictionary, not null.
                var result = new Dictionary<string, string>();
                var json = string.IsNullOrEmpty(RawValue?.Data) ? null : JsonObject.Parse(RawValue.Data);
                if (json != null)
                {
                    foreach (var key in json.Keys)
                    {
                        // Each value is stored as the string JsonObject.Get returns, so numbers
                        // and nested values are not typed here.
                        result[key] = json.Get(key);
                    }
                }

                return result;
            }

            // Writing serializes a string dictionary, so every value goes back as a JSON string: a
            // value read as 5 is written as "5". Assigning null clears RawValue.
            set { RawValue = value == null ? null : new JsonObjectWrapper(JsonSerializer.SerializeToString(value)); }
        }
    }
}

namespace Dalrotia.Acp.Resources.Common
{
    /// <summary>What a licence and a device licence of the backend have in common.</summary>
    [DataContract]
    public class LicenseBase
    {
        [DataMember(Name = "license_id")]
        public string LicenseId { get; set; }

        [DataMember(Name = "app_id")]
        public string AppId { get; set; }

        [DataMember(Name = "type")]
        public LicenseType Type { get; set; }

        /// <summary>
        /// The date is kept as text, and GetExpirationDateAsUtc parses it on each call.
        /// </summary>
        [DataMember(Name = "expiration_date")]
        public string ExpirationDate { get; set; }

        [DataMember(Name = "expired")]
        public bool Expired { get; set; }

        [DataMember(Name = "subscription")]
        public Subscription Subscription { get; set; }

        [DataMember(Name = "subscription_type")]
        public SubscriptionType SubscriptionType { get; set; }

        [DataMember(Name = "devices_limit")]
        public int DevicesLimit { get; set; }

        [DataMember(Name = "runtime")]
        public int Runtime { get; set; }

        [DataMember(Name = "runtime_unit")]
        public string RuntimeUnit { get; set; }

        [DataMember(Name = "is_beta_otc")]
        public bool IsBetaOtc { get; set; }

        [DataMember(Name = "renewal_link")]
        public string RenewalLink { get; set; }

        [DataMember(Name = "campaign_acronym")]
        public string CampaignAcronym { get; set; }

        /// <summary>The expiration date in UTC (a date without zone counts as UTC); DateTime.MinValue when it is missing or unreadable.</summary>
        public DateTime GetExpirationDateAsUtc()
        {
            DateTime result;
            // AssumeUniversal reads a text without a zone as UTC. AdjustToUniversal moves a text
            // with an offset such as +02:00 to UTC, two hours earlier. A null or unparsable text
            // gives MinValue, which compares earlier than any real date, so a comparison with now
            // treats it as already past.
            return DateTime.TryParse(ExpirationDate, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out result)
                ? result
                : DateTime.MinValue;
        }
    }
}

namespace Dalrotia.Acp.Resources.ConnectServices
{
    /// <summary>
    /// Unknown is 0, the value an enum member holds when the JSON has no key for it. The members
    /// are numbered in declaration order, so reordering them changes the meaning of any payload
    /// that carries the number rather than the name.
    /// </summary>
    public enum LicenseType
    {
        Unknown,
        License,
        Purchased,
        Perpetual,
        Managed,
        Prototype,
        Testlicense,

        // Used by the service host's licence logic (061).
        Free,
        Paid,
        TrialLicense,
        PreActivatedPayingUser
    }

    public enum Subscription
    {
        None
    }

    public enum SubscriptionType
    {
        None,
        PrimarySubscription
    }

    public enum AppType
    {
        Usage,
        Bundle
    }

    public enum Browser
    {
        Unknown,
        GoogleChrome,
        MozillaFirefox,
        Microsoft,
        InternetExplorer,
        /// <summary>
        /// Chrome and Firefox share the values of GoogleChrome and MozillaFirefox, so both names
        /// parse to the same value. ToString on such a value may return either name, so do not rely
        /// on which one it gives.
        /// </summary>
        Chrome = GoogleChrome,
        Firefox = MozillaFirefox
    }

    /// <summary>A backend app (a product or a bundle of products) and its store texts.</summary>
    [DataContract]
    public class App
    {
        /// <summary>The resource id, copied here by the code that reads the app.</summary>
        public string Id { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "prototype")]
        public string Prototype { get; set; }

        [DataMember(Name = "type")]
        public AppType Type { get; set; }

        [DataMember(Name = "license_type")]
        public LicenseType LicenseType { get; set; }

        [DataMember(Name = "is_upgradeable")]
        public bool IsUpgradeable { get; set; }

        [DataMember(Name = "resource")]
        public AppResource Resource { get; set; }

        [DataContract]
        public class AppResource
        {
            /// <summary>
            /// The JSON key is "oeName", unlike the snake_case keys around it.
            /// </summary>
            [DataMember(Name = "oeName")]
            public string Name { get; set; }

            [DataMember(Name = "icon")]
            public string Icon { get; set; }

            [DataMember(Name = "upgrade")]
            public string UpgradeText { get; set; }

            [DataMember(Name = "one_liner")]
            public string OneLiner { get; set; }

            [DataMember(Name = "image_url")]
            public string ImageUrl { get; set; }

            [DataMember(Name = "short_description")]
            public string ShortDescription { get; set; }

            [DataMember(Name = "long_description")]
            public string LongDescription { get; set; }

            [DataMember(Name = "privacy_policy")]
            public string PrivacyPolicy { get; set; }

            [DataMember(Name = "features")]
            public List<OeFeature> Features { get; set; }

            [DataMember(Name = "screenshots")]
            public List<Screenshot> Screenshots { get; set; }

            [DataMember(Name = "platforms")]
            public PlatformList Platforms { get; set; }

            [DataContract]
            public class OeFeature
            {
                [DataMember(Name = "title")]
                public string Title { get; set; }

                [DataMember(Name = "description")]
                public string Description { get; set; }
            }

            [DataContract]
            public class Screenshot
            {
                [DataMember(Name = "image_source")]
                public string ImageSource { get; set; }
            }

            [DataContract]
            public class PlatformList
            {
                [DataMember(Name = "os")]
                public List<string> Os { get; set; }

                /// <summary>
                /// Browsers are plain strings here, not the Browser enum used in BrowserData.
                /// </summary>
                [DataMember(Name = "browsers")]
                public List<string> Browsers { get; set; }
            }
        }
    }

    [DataContract]
    public class License : Common.LicenseBase
    {
    }

    [DataContract]
    public class DeviceLicense : Common.LicenseBase
    {
    }

    /// <summary>This device as the backend knows it.</summary>
    [DataContract]
    public class Device : ICloneable
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "alias")]
        public string Alias { get; set; }

        [DataMember(Name = "hardware_id")]
        public string HardwareId { get; set; }

        [DataMember(Name = "type")]
        public string Type { get; set; }

        [DataMember(Name = "state")]
        public string State { get; set; }

        /// <summary>
        /// Hidden and Locked are nullable, so an absent value stays distinct from false.
        /// </summary>
        [DataMember(Name = "hidden")]
        public bool? Hidden { get; set; }

        [DataMember(Name = "locked")]
        public bool? Locked { get; set; }

        [DataMember(Name = "brand")]
        public string Brand { get; set; }

        [DataMember(Name = "model")]
        public string Model { get; set; }

        [DataMember(Name = "country")]
        public string Country { get; set; }

        [DataMember(Name = "os")]
        public string Os { get; set; }

        [DataMember(Name = "os_version")]
        public string OsVersion { get; set; }

        [DataMember(Name = "os_type")]
        public string OsType { get; set; }

        [DataMember(Name = "agent_version")]
        public string AgentVersion { get; set; }

        [DataMember(Name = "agent_language")]
        public string AgentLanguage { get; set; }

        [DataMember(Name = "download_source")]
        public string DownloadSource { get; set; }

        [DataMember(Name = "others")]
        public OthersData Others { get; set; }

        /// <summary>A copy whose Others is its own, so per-user fields can be set on it.</summary>
        public object Clone()
        {
            // MemberwiseClone copies every field shallowly, and then only Others is replaced.
            var copy = (Device)MemberwiseClone();
            // A missing Others becomes an empty one on the copy, so a copy always has Others. The
            // OthersData copy is itself shallow, so its lists and nested objects, such as
            // Browsers, MacAddresses, Disks and Cpu, are still shared with the original.
            copy.Others = Others == null ? new OthersData() : (OthersData)Others.MemberwiseCopy();
            return copy;
        }

        [DataContract]
        public class OthersData
        {
            [DataMember(Name = "os_version")]
            public string OsVersion { get; set; }

            [DataMember(Name = "os_type")]
            public string OsType { get; set; }

            [DataMember(Name = "motherboard")]
            public MotherBoard MotherBoard { get; set; }

            [DataMember(Name = "cpu")]
            public CPU Cpu { get; set; }

            [DataMember(Name = "memory")]
            public MemoryInfo Memory { get; set; }

            [DataMember(Name = "graphic_cards")]
            public IEnumerable<GraphicCardInfo> GraphicCards { get; set; }

            [DataMember(Name = "disks")]
            public IEnumerable<HardDiskInfo> Disks { get; set; }

            [DataMember(Name = "browsers")]
            public List<BrowserData> Browsers { get; set; }

            [DataMember(Name = "screen_resolution")]
            public string ScreenResolution { get; set; }

            [DataMember(Name = "mac_addresses")]
            public List<string> MacAddresses { get; set; }

            [DataMember(Name = "ucrt")]
            public bool Ucrt { get; set; }

            [DataMember(Name = "experiment_id")]
            public string ExperimentId { get; set; }

            [DataMember(Name = "experiment_group")]
            public string ExperimentGroup { get; set; }

            /// <summary>
            /// MemberwiseClone is protected, so Device.Clone cannot call it on an OthersData
            /// instance directly. This internal helper makes that call possible.
            /// </summary>
            internal object MemberwiseCopy()
            {
                return MemberwiseClone();
            }
        }
    }

    [DataContract]
    public class MotherBoard
    {
        [DataMember(Name = "brand")]
        public string Brand { get; set; }

        [DataMember(Name = "model")]
        public string Model { get; set; }
    }

    [DataContract]
    public class CPU
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "frequency")]
        public int Frequency { get; set; }

        [DataMember(Name = "threads")]
        public int Threads { get; set; }
    }

    [DataContract]
    public class MemoryInfo
    {
        [DataMember(Name = "total_size")]
        public long TotalSize { get; set; }

        [DataMember(Name = "frequency")]
        public int Frequency { get; set; }
    }

    [DataContract]
    public class HardDiskInfo
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        /// <summary>
        /// The size is nullable, so a disk with an unknown size can be sent without a value.
        /// </summary>
        [DataMember(Name = "size")]
        public ulong? Size { get; set; }
    }

    [DataContract]
    public class GraphicCardInfo
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }
    }

    /// <summary>An installed browser; Default is "1" for the default browser.</summary>
    [DataContract]
    public class BrowserData
    {
        [DataMember(Name = "browser")]
        public Browser Browser { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "version")]
        public string Version { get; set; }

        [DataMember(Name = "default")]
        public string Default { get; set; }
    }
}

namespace Dalrotia.Acp.Resources.ConnectClient
{
    /// <summary>An app as the launcher shows it.</summary>
    [DataContract]
    public class AppInformation
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "app_type")]
        public AppType AppType { get; set; }

        [DataMember(Name = "prototype")]
        public string Prototype { get; set; }

        /// <summary>
        /// The licence type is plain text here, unlike the LicenseType enum on App and LicenseBase.
        /// </summary>
        [DataMember(Name = "license_type")]
        public string LicenseType { get; set; }

        [DataMember(Name = "display_text")]
        public string DisplayText { get; set; }

        [DataMember(Name = "icon")]
        public AppIconData Icon { get; set; }

        [DataMember(Name = "order")]
        public int Order { get; set; }

        [DataMember(Name = "upgradeable")]
        public bool Upgradeable { get; set; }

        [DataMember(Name = "upgrade_text")]
        public string UpgradeText { get; set; }
    }

    [DataContract]
    public class AppIconData
    {
        [DataMember(Name = "active")]
        public string Active { get; set; }

        [DataMember(Name = "inactive")]
        public string Inactive { get; set; }
    }

    /// <summary>A licence as the launcher shows it: the licence, the days it has left and its app.</summary>
    [DataContract]
    public partial class LicenseInformation : Common.LicenseBase
    {
        /// <summary>
        /// Nothing here computes DaysLeft from ExpirationDate; whoever fills the object sets it.
        /// </summary>
        [DataMember(Name = "days_left")]
        public int DaysLeft { get; set; }

        [DataMember(Name = "app")]
        public AppInformation App { get; set; }
    }
}
