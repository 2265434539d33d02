// The browser facts the OE classes read through BrowserInfo.Instance (first commit lacks the
// class). Browsers are found as Windows registers them: the "App Paths" key of their executable.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Dalrotia.OE.WinCore.Interface;
using BrowserData = Dalrotia.Acp.Resources.ConnectServices.BrowserData;
using AcpBrowser = Dalrotia.Acp.Resources.ConnectServices.Browser;

namespace Dalrotia.OE.WinCore
{
    public class BrowserInfo : IBrowserInfo
    {
        private const string AppPaths = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\";

        private static readonly Dictionary<AcpBrowser, string> Executables = new Dictionary<AcpBrowser, string>
        {
            { AcpBrowser.GoogleChrome, "chrome.exe" }, { AcpBrowser.MozillaFirefox, "firefox.exe" },
            { AcpBrowser.InternetExplorer, "iexplore.exe" }, { AcpBrowser.Microsoft, "msedge.exe" }
        };

        private readonly IRegistryAccess registryAccess;

        public BrowserInfo(IRegistryAccess registryAccess)
        {
            this.registryAccess = registryAccess;
        }

        public static BrowserInfo Instance { get; } = new BrowserInfo(new RegistryAccess());

        public string GetExecutablePathOf(AcpBrowser browser)
        {
            if (!Executables.TryGetValue(browser, out var exe))
                return null;
            var path = registryAccess.GetValue(AppPaths + exe, string.Empty)?.Trim('"');
            return string.IsNullOrEmpty(path) || !File.Exists(path) ? null : path;
        }

        // The browser whose executable the path names (Unknown for any other).
        public static AcpBrowser BrowserOf(string executablePath) =>
            Executables.FirstOrDefault(e => string.Equals(e.Value, Path.GetFileName(executablePath), StringComparison.OrdinalIgnoreCase)).Key;

        public bool IsBrowserInstalled(AcpBrowser browser) => GetExecutablePathOf(browser) != null;

        public bool IsInstanceRunningOf(AcpBrowser browser) =>
            Executables.TryGetValue(browser, out var exe) && Process.GetProcessesByName(Path.GetFileNameWithoutExtension(exe)).Any();

        public string GetNameOf(AcpBrowser browser) => VersionInfo(browser)?.ProductName;

        public string GetVersionOf(AcpBrowser browser) => VersionInfo(browser)?.ProductVersion;

        public string GetMajorVersionOf(AcpBrowser browser) => VersionInfo(browser)?.ProductMajorPart.ToString();

        // The same facts asked with the product's own Browser names (older callers).
        public string GetExecutablePathOf(Browser browser) => GetExecutablePathOf(ToAcp(browser));

        public bool BrowserIsInstalled(Browser browser) => IsBrowserInstalled(ToAcp(browser));

        public bool IsInstanceRunningOf(Browser browser) => IsInstanceRunningOf(ToAcp(browser));

        public string GetNameOf(Browser browser) => GetNameOf(ToAcp(browser));

        public string GetVersionOf(Browser browser) => GetVersionOf(ToAcp(browser));

        public List<BrowserData> GetInstalledBrowsersData(string userSid) => GetBrowsersData(b => true);

        public List<BrowserData> GetBrowsersData(Func<AcpBrowser, bool> condition)
        {
            return Executables.Keys
                .Where(IsBrowserInstalled)
                .Select(b => new BrowserData { Browser = b, Name = GetNameOf(b), Version = GetVersionOf(b) })
                .Where(data => condition(data.Browser))
                .ToList();
        }

        private static AcpBrowser ToAcp(Browser browser) => browser.ToAcpBrowser();

        private FileVersionInfo VersionInfo(AcpBrowser browser)
        {
            var path = GetExecutablePathOf(browser);
            return path == null ? null : FileVersionInfo.GetVersionInfo(path);
        }
    }

    public static class UriEnvironmentExtensions
    {
        /// <summary>A URI whose scheme encrypts the connection (https, wss).</summary>
        public static bool IsSecure(this Uri uri) => uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == "wss";

        /// <summary>A backend of the test environment: one on this machine.</summary>
        public static bool PointsToTestEnvironment(this Uri uri) => uri.IsLoopback;

        /// <summary>A backend of the acceptance environment: a host whose first label is "acceptance".</summary>
        public static bool PointsToAcceptanceEnvironment(this Uri uri) =>
            uri.Host.StartsWith("acceptance.", StringComparison.OrdinalIgnoreCase);
    }
}
