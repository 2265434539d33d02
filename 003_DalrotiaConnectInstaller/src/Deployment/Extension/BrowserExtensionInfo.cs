/*
 * Describes a browser extension and answers, for Chrome and Firefox, whether it can be installed
 * and whether it already is. Whether it can be installed depends on the configured ids and on the
 * browser being present. It counts as installed when every browser that qualifies already has its
 * sideload file.
 */
using System;
using Dalrotia.Connect.Installer.Deployment.App;

namespace Dalrotia.Connect.Installer.Deployment.Extension
{
    public class BrowserExtensionInfo : IBrowserExtensionInfo
    {
        private readonly IInstallStateProvider installStateProvider;
        private readonly ISideloadedStateProvider sideloadedStateProvider;

        public string FirefoxExtensionId { get; private set; }
        public Uri FirefoxExtensionDownloadUri { get; private set; }
        public string ChromeExtensionId { get; private set; }

        public string DisplayName { get; private set; }

        /// <summary>
        /// Same as DisplayName, because extensions have no separate generic name.
        /// </summary>
        public string GenericDisplayName => DisplayName;

        public Uri IconGrey { get; private set; }

        /// <summary>
        /// Fixed to Free for browser extensions.
        /// </summary>
        public LicenseType LicenseType => LicenseType.Free;

        public string Marketingtext { get; private set; }

        public AppPrototype Prototype { get; private set; }

        public BrowserExtensionInfo(
            AppPrototype prototype,
            string chromeExtensionId,
            string firefoxExtensionId,
            Uri firefoxExtensionDownloadUri,
            string displayName,
            string marketingText,
            Uri iconGrey,
            IInstallStateProvider installStateProvider,
            ISideloadedStateProvider sideloadedStateProvider)
        {
            this.sideloadedStateProvider = sideloadedStateProvider;
            this.installStateProvider = installStateProvider;
            Prototype = prototype;
            ChromeExtensionId = chromeExtensionId;
            FirefoxExtensionId = firefoxExtensionId;
            FirefoxExtensionDownloadUri = firefoxExtensionDownloadUri;
            DisplayName = displayName;
            Marketingtext = marketingText;
            IconGrey = iconGrey;
        }

        /// <summary>
        /// True only when at least one browser qualifies and each qualifying browser is sideloaded.
        /// Example: Chrome qualifies and its file exists while Firefox does not qualify, so this
        /// returns true. If Firefox also qualifies but has no .xpi file, it returns false, and if
        /// neither browser qualifies it returns false.
        /// </summary>
        public bool IsInstalled()
        {
            bool canBeInstalledForChrome = CanBeInstalledForChrome();
            bool canBeInstalledForFirefox = CanBeInstalledForFirefox();

            if (!canBeInstalledForChrome && !canBeInstalledForFirefox)
            {
                return false;
            }

            if (canBeInstalledForChrome && !IsSideloadedForChrome())
            {
                return false;
            }

            if (canBeInstalledForFirefox && !IsSideloadedForFirefox())
            {
                return false;
            }

            return true;
        }

        public bool CanBeInstalled()
        {
            return CanBeInstalledForChrome() || CanBeInstalledForFirefox();
        }

        public bool CanBeInstalledForChrome()
        {
            // Needs a Chrome extension id and the browser reported as present by the install state
            // provider.
            return ChromeExtensionId != null && installStateProvider.IsInstalled("com.google.Chrome");
        }

        public bool CanBeInstalledForFirefox()
        {
            // Firefox also needs a download address, because its deployer fetches the package from
            // it before copying.
            return FirefoxExtensionId != null && FirefoxExtensionDownloadUri != null &&
                   installStateProvider.IsInstalled(BrowserInfo.FireFox.AppBundleId);
        }

        public bool IsSideloadedForChrome()
        {
            return sideloadedStateProvider.IsSideloadedForChrome(ChromeExtensionId);
        }

        public bool IsSideloadedForFirefox()
        {
            return sideloadedStateProvider.IsSideloadedForFirefox(FirefoxExtensionId);
        }

        public Version GetVersion()
        {
            // No version is tracked for extensions, so callers get null.
            return null;
        }
    }
}
