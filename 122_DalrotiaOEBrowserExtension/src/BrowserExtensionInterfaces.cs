// The interfaces this part's classes implement and take (first commit lacks them), with the
// members of their implementations, and FirefoxInfo, the one IFirefoxInfo that nothing implemented.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;
using Browser = Dalrotia.Acp.Resources.ConnectServices.Browser;

namespace Dalrotia.OE.BrowserExtension
{
    public interface IChromeInfo
    {
        string GetGoogleChromeExtensionPath(string extensionId);
        string GetGoogleChromePrefrencesWildCardPath();
        string GetAlternativeChromePreferencesPath(string filePath);
        string GetDefaultUserDataPath();
        string GetBrowserName();
        string GetCookiePath();
        string GetPathToDataBaseFile(string extensionId);
    }

    public interface IFirefoxInfo
    {
        string GetBrowserName();
        string GetMozillaPath();
        string GetProfilesRootPath();
        string GetProfilesConfigFilePath();
        string GetDefaultProfilePath();
        string GetExtensionPath(string extensionId);
        string GetExtensionsPreferencesFilePath();
        string GetCookiePath();
    }

    public interface IBrowserExtensionRepository
    {
        event EventHandler<EventArgs<BrowserExtensionInfo>> BrowserExtensionInfoAdded;
        event EventHandler<EventArgs<BrowserExtensionInfo>> BrowserExtensionInfoRemoved;
        event EventHandler<EventArgs<BrowserExtensionInfo>> BrowserExtensionInfoChanged;
        void Start();
        void Stop();
        List<BrowserExtensionInfo> GetBrowserExtensionInfos();
    }

    /// <summary>
    /// Every query is scoped to one user by userSid. The overload that takes a Browser narrows the
    /// enabled check to that one browser.
    /// </summary>
    public interface IBrowserExtensions
    {
        event EventHandler<BrowserExtensonsChangedEventArgs> ExtensionsChanged;
        event EventHandler Started;
        string CurrentUserSid { get; }
        bool IsStarted { get; }
        List<ExtensionInfo> GetExtensionInfo(string serviceId, string userSid);
        bool IsExtensionInstalled(string serviceId, string userSid);
        bool IsExtensionEnabled(string serviceId, string userSid);
        bool IsExtensionEnabled(string serviceId, Browser browser, string userSid);
    }

    public interface IBrowserExtensionInfoMatcher
    {
        string GetServiceId(string extensionId);
        void UpdateExtensionIdsServiceIdentifierMap(List<ServiceModel> serviceModels);
    }

    /// <summary>
    /// Start and Stop return bool rather than throwing, so callers see success or failure from the
    /// return value.
    /// </summary>
    public interface IBrowserMonitor
    {
        event EventHandler<EventArgs<Browser>> BrowserInstalled;
        event EventHandler<EventArgs<Browser>> BrowserUninstalled;
        bool Start();
        bool Stop();
    }

    public interface IBrowserExtensionMonitor
    {
        event EventHandler<BrowserExtensionsEventArgs> ExtensionsChanged;
        IEnumerable<BrowserExtensionInfo> BrowserExtensionInfos { get; }
        Browser Browser { get; }
        bool Start();
        bool Stop();
    }

    public interface IBrowserExtensionEventTracker
    {
        void TrackExtensionChangedEvent(List<ExtensionInfo> browserExtensionsInfo);
    }

    public interface ICookieAccessor
    {
        void SetCookies();
    }

    /// <summary>
    /// Where Firefox keeps its profiles for the active user: %APPDATA%\Mozilla\Firefox, profiles.ini naming the default
    /// profile, and extensions.json in that profile.
    /// </summary>
    [Export(typeof(IFirefoxInfo))]
    public class FirefoxInfo : IFirefoxInfo
    {
        /// <summary>
        /// Used both to resolve the user's special folder and to test whether profiles.ini exists.
        /// </summary>
        private readonly ISystemIOWrapper systemIoWrapper;
        /// <summary>
        /// Supplies the active session's user SID. Paths are therefore built for the logged-in user
        /// rather than for the account this process runs under.
        /// </summary>
        private readonly ISessionManager sessionManager;

        /// <summary>
        /// MEF builds the export through this constructor, passing in the two imported services.
        /// </summary>
        [ImportingConstructor]
        public FirefoxInfo(ISystemIOWrapper systemIoWrapper, ISessionManager sessionManager)
        {
            this.systemIoWrapper = systemIoWrapper;
            this.sessionManager = sessionManager;
        }

        public string GetBrowserName() => BrowserInfo.Instance.GetNameOf(Browser.MozillaFirefox);

        /// <summary>
        /// The active session is looked up again on every call, so the path follows whichever user
        /// is active at that moment.
        /// </summary>
        public string GetMozillaPath() =>
            Path.Combine(systemIoWrapper.GetSpecialFolderPath(Environment.SpecialFolder.ApplicationData, sessionManager.GetActiveSession().UserSid, true), "Mozilla");

        public string GetProfilesRootPath() => Path.Combine(GetMozillaPath(), "Firefox");

        public string GetProfilesConfigFilePath() => Path.Combine(GetProfilesRootPath(), "profiles.ini");

        /// <summary>The profile marked Default=1 in profiles.ini (or its only profile); null without a readable profiles.ini.</summary>
        public string GetDefaultProfilePath()
        {
            var iniPath = GetProfilesConfigFilePath();
            // Without a profiles.ini there is no profile path, and Combine passes this null on to
            // every path built from it.
            if (!systemIoWrapper.FileExists(iniPath))
                return null;
            // The using block disposes the LockedIniFile once the lookup ends, on every return
            // path.
            using (var ini = new LockedIniFile(iniPath))
            {
                // Keeps the key/value dictionaries of every section whose name starts with
                // "Profile", for example Profile0 and Profile1.
                var profiles = ini.ReadFileContent().Where(s => s.Key.StartsWith("Profile")).Select(s => s.Value).ToList();
                // With two or more sections, the first one marked Default=1 wins. For example, if
                // Profile0 has no Default key and Profile1 has Default=1, Profile1 is chosen; if
                // none is marked, the result is null.
                var profile = profiles.Count == 1 ? profiles[0] : profiles.FirstOrDefault(p => p.TryGetValue("Default", out var d) && d == "1");
                if (profile == null || !profile.TryGetValue("Path", out var path))
                    return null;
                // profiles.ini writes paths with forward slashes, so "Profiles/abc.default"
                // becomes "Profiles\abc.default" on Windows.
                path = path.Replace('/', Path.DirectorySeparatorChar);
                // IsRelative=1 roots the path under the Firefox folder, giving
                // ...\Mozilla\Firefox\Profiles\abc.default. A missing IsRelative key, or any other
                // value, keeps the path exactly as written.
                return profile.TryGetValue("IsRelative", out var relative) && relative == "1" ? Path.Combine(GetProfilesRootPath(), path) : path;
            }
        }

        /// <summary>
        /// Gives &lt;profile&gt;\extensions\&lt;extensionId&gt;, or null when no default profile
        /// was found.
        /// </summary>
        public string GetExtensionPath(string extensionId) => Combine(GetDefaultProfilePath(), Path.Combine("extensions", extensionId));

        public string GetExtensionsPreferencesFilePath() => Combine(GetDefaultProfilePath(), "extensions.json");

        public string GetCookiePath() => Combine(GetDefaultProfilePath(), "cookies.sqlite");

        /// <summary>
        /// Returns null instead of combining, so a missing profile gives null paths rather than
        /// paths relative to the working folder.
        /// </summary>
        private static string Combine(string profilePath, string relativePath) => profilePath == null ? null : Path.Combine(profilePath, relativePath);
    }
}

namespace Dalrotia.OE
{
    /// <summary>Runs a command against an SQLite database file (the service host's SqLiteDataAccess implements it).</summary>
    public interface ISqLiteDataAccess
    {
        void Write(string databaseFilePath, SQLiteCommand command);
    }
}
