/*
 * Builds the Mixpanel profile update for this launcher. Most property names are keyed by the
 * product's PartnerId. First-seen values go into set-once, and current values (language, version,
 * shared settings, last seen, account count) go into set. Older name forms go into an unset list.
 * When this is the master launcher, it also fills partner-independent totals, and it adds an IE
 * rendering-engine entry when an Internet Explorer major version is found.
 */
namespace Dalrotia.OE.ServiceHost
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;

    using Dalrotia.Mixpanel;
    using Dalrotia.OE.WinCore;
    using Dalrotia.OE.WinCore.Extensions;
    using Dalrotia.OE.WinCore.Interface;
    using Dalrotia.OE.WinCore.Utility;

    [Export(typeof(IMixPanelProfileDataFactory))]
    public class MixPanelProfileDataFactory : IMixPanelProfileDataFactory
    {
        private readonly IDataStorage dataStorage;
        private readonly IBrowserInfo browserInfo;
        private readonly IOeProductInfo oeProductInfo;

        [ImportingConstructor]
        public MixPanelProfileDataFactory(IDataStorage dataStorage, IBrowserInfo browserInfo)
        { 
            this.dataStorage = dataStorage;
            this.browserInfo = browserInfo;
            // The product info comes from a singleton and not from the injected constructor
            // parameters.
            this.oeProductInfo = OeProductInfo.Instance;
        }

        public MixPanelProfileData Create()
        {
            // Read once so that every first-seen and last-seen value in this update shares the
            // same timestamp.
            string nowDate = MixpanelEventTracker.GetMixpanelUtcDateTime();

            IDictionary<string, object> setOnceProperties = new Dictionary<string, object>
                                                                {
                                                                    { "First Seen", nowDate },
                                                                    { "Launcher '" + this.oeProductInfo.PartnerId + "' First Seen", nowDate }
                                                                };
            // These names put PartnerId without quotes, while the set keys below quote it. For
            // PartnerId 7, "Launcher 7 Version" is removed and "Launcher '7' Version" is written.
            List<string> unsetProperties = new List<string>
                                           {
                                                   "DeviceID",
                                                   "Launcher " + this.oeProductInfo.PartnerId + " Language",
                                                   "Launcher " + this.oeProductInfo.PartnerId + " " + "Version",
                                                   "Launcher " + this.oeProductInfo.PartnerId + " " + "Download Source",
                                                   "Launcher " + this.oeProductInfo.PartnerId + " " + "Last Seen",
                                                   "Launcher " + this.oeProductInfo.PartnerId + " " + "First Seen",
                                                   "Launcher '" + this.oeProductInfo.PartnerId + "' Ui",
                                                   "Launcher '" + this.oeProductInfo.PartnerId + "' Tracking ID",
                                                   "Launcher Ui"
                                           };

            IDictionary<string, object> setProperties = new Dictionary<string, object>();

            int uniqueAccountCount = this.GetUniqueAccountCount();

            setProperties["Launcher '" + this.oeProductInfo.PartnerId + "' Language"] = this.oeProductInfo.Culture.GetLongLanguage();
            setProperties["Launcher '" + this.oeProductInfo.PartnerId + "' Version"] = this.oeProductInfo.CurrentVersion.ToString();
            setProperties["Launcher '" + this.oeProductInfo.PartnerId + "' Download Source"] = OeSharedSettings.DownloadSource;
            setProperties["Launcher '" + this.oeProductInfo.PartnerId + "' Bundle ID"] = OeSharedSettings.BundleId;
            setProperties["Launcher '" + this.oeProductInfo.PartnerId + "' Last Seen"] = nowDate;
            // The value is always 0 or 1; see GetUniqueAccountCount.
            setProperties["Launcher '" + this.oeProductInfo.PartnerId + "' Accounts"] = uniqueAccountCount;
            setProperties["Launcher '" + this.oeProductInfo.PartnerId + "' ExperimentId"] = OeSharedSettings.ExperimentId;
            setProperties["Launcher '" + this.oeProductInfo.PartnerId + "' ExperimentGroup"] = OeSharedSettings.ExperimentGroup;

            if (this.oeProductInfo.IsMasterLauncher)
            {
                setOnceProperties.Add("Launcher First Seen", nowDate);
                // This reads the clock a second time, so the value can differ slightly from
                // nowDate.
                setProperties["Launcher Last Seen"] = MixpanelEventTracker.GetMixpanelUtcDateTime();
                setProperties["Launcher Accounts"] = uniqueAccountCount;
            }

            string majorVersion = this.browserInfo.GetMajorVersionOf(Browser.InternetExplorer);
            if (!string.IsNullOrEmpty(majorVersion))
            {
                // For example, a major version "11" gives "IE 11".
                setProperties["Launcher Rendering Engine"] = $"IE {majorVersion}";
            }

            return new MixPanelProfileData(setProperties, setOnceProperties, unsetProperties);
        }

        private int GetUniqueAccountCount()
        {
            // Counts as logged in when either stored token is non-empty, so at most one account is
            // ever reported.
            bool isLoggedIn = !string.IsNullOrEmpty(this.dataStorage.GetApplicationProperty("token"))
                              || !string.IsNullOrEmpty(this.dataStorage.GetApplicationProperty("customKitToken"));

            return isLoggedIn ? 1 : 0;
        }
    }
}
