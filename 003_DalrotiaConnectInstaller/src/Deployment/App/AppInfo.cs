/*
 * Describes an installable product: its bundle id, prototype, primary and beta package URIs,
 * display texts, grey icon and license type. It also holds an install-state provider that answers
 * whether the product is installed and where. CreateFromPrototype fills these in per prototype,
 * returning this class for Antivirus and Vpn and a BrowserExtensionInfo for SafeSearch and Abs.
 * IsInstalled and GetVersion both look the product up by BundleId through that provider, and
 * GetVersion then reads the version from the installed bundle's Info.plist.
 */
using System;
using System.IO;
using Dalrotia.Connect.Installer.Deployment.Extension;
using Foundation;

namespace Dalrotia.Connect.Installer.Deployment.App
{
    public class AppInfo : IAppInfo
    {
        /// <summary>
        /// Resolves install state and local path by bundle id. Antivirus gets
        /// AvInstallStateProvider and Vpn gets the default provider.
        /// </summary>
        private readonly IInstallStateProvider installStateProvider;

        public string BundleId { get; private set; }

        public AppPrototype Prototype { get; private set; }

        public Uri DownloadUri { get; private set; }

        public Uri BetaDownloadUri { get; private set; }

        public string DisplayName { get; private set; }

        public string GenericDisplayName { get; private set; }

        public string Marketingtext { get; private set; }

        public Uri IconGrey { get; private set; }

        public LicenseType LicenseType { get; private set; }


        /// <summary>
        /// Protected, so other code obtains instances through CreateFromPrototype; every property
        /// is fixed after construction.
        /// </summary>
        protected AppInfo(AppPrototype prototype, string bundleId, Uri downloadUri, Uri betaDownloadUri,
            string displayName, string genericDisplayName, string marketingText, Uri iconGrey,
            LicenseType licenseType, IInstallStateProvider installStateProvider)
        {
            Prototype = prototype;
            BundleId = bundleId;
            DownloadUri = downloadUri;
            BetaDownloadUri = betaDownloadUri;
            DisplayName = displayName;
            GenericDisplayName = genericDisplayName;
            Marketingtext = marketingText;
            IconGrey = iconGrey;
            LicenseType = licenseType;
            this.installStateProvider = installStateProvider;
        }

        public bool IsInstalled() => installStateProvider.IsInstalled(BundleId);

        /// <summary>
        /// Every AppInfo reports itself installable; no condition is checked.
        /// </summary>
        public bool CanBeInstalled()
        {
            return true;
        }

        /// <summary>
        /// Returns null when the provider has no path for the bundle id, or when the plist cannot
        /// be read or parsed.
        /// </summary>
        public Version GetVersion()
        {
            var localPath = installStateProvider.GetPath(BundleId);

            if (localPath == null)
            {
                return null;
            }

            var infoPath = Path.Combine(localPath, "Contents/Info.plist");

            try
            {
                var infoPlist = NSDictionary.FromFile(infoPath);
                // A missing file or key ends in a null whose ToString throws, and the catch turns
                // that into null. A value such as "4.2.1" parses to Version 4.2.1, while "4.2
                // beta" fails to parse and also yields null.
                return new Version(((NSString) infoPlist?["CFBundleShortVersionString"]).ToString());
            }
            catch (Exception e)
            {
                Logger.Instance.Error($"Failed to get the version in {infoPath}. Error: {e.Message}");
                return null;
            }
        }

        /// <summary>
        /// Defaults to the Free license, which makes the display name start with "Free ".
        /// </summary>
        public static IProductInfo CreateFromPrototype(AppPrototype prototype)
        {
            return CreateFromPrototype(prototype, LicenseType.Free);
        }

        /// <summary>
        /// Each case fixes the bundle id, URIs, names, icon and provider. Unknown prototypes throw
        /// a plain Exception naming the prototype.
        /// </summary>
        public static IProductInfo CreateFromPrototype(AppPrototype prototype, LicenseType licenseType)
        {
            switch (prototype)
            {
                case AppPrototype.Antivirus:
                    return new AppInfo(AppPrototype.Antivirus,
                        "com.dalrotia.controlcenter",
                        new Uri("https://install.vendor-update.example/package/antivirus/osx/int/pecl/Antivirus.pkg"),
                        new Uri("https://qa.vendor.example/package/antivirus/osx/int/pecl/Antivirus.pkg"),
                        GetDisplayName("Antivirus", licenseType),
                        "Antivirus",
                        GetMarketingText(AppPrototype.Antivirus),
                        new Uri("images/apps/antivirus-grey.png", UriKind.Relative),
                        licenseType,
                        new AvInstallStateProvider()
                    );
                case AppPrototype.Vpn:
                    return new AppInfo(AppPrototype.Vpn,
                        "com.dalrotia.macvpn",
                        new Uri("https://download.vendor.example/download/vpn-mac/package/vpn.pkg"),
                        new Uri("https://beta.vendor.example/download/vpn-mac/package/vpn.pkg"),
                        GetDisplayName("Phantom VPN", licenseType),
                        "Phantom VPN",
                        GetMarketingText(AppPrototype.Vpn),
                        new Uri("images/apps/vpn-grey.png", UriKind.Relative),
                        licenseType,
                        new DefaultInstallStateProvider()
                    );
                // The browser-extension cases take a different argument set with two state
                // providers, and licenseType has no effect on them.
                case AppPrototype.SafeSearch:
                    return new BrowserExtensionInfo(AppPrototype.SafeSearch,
                        "ipmkfpcnmccejididiaagpgchgjfajgp",
                        null,
                        null,
                        "SafeSearch",
                        GetMarketingText(AppPrototype.SafeSearch),
                        new Uri("images/apps/safesearch-grey.png", UriKind.Relative),
                        new DefaultInstallStateProvider(),
                        new SideloadedStateProvider());
                case AppPrototype.Abs:
                    return new BrowserExtensionInfo(AppPrototype.Abs,
                        null,
                        "abs@dalrotia.com",
                        new Uri("https://install.vendor-update.example/package/abs/firefox/abs-webext.xpi"),
                        "Browser Safety",
                        GetMarketingText(AppPrototype.Abs),
                        new Uri("images/apps/abs-grey.png", UriKind.Relative),
                        new DefaultInstallStateProvider(),
                        new SideloadedStateProvider());
                default:
                    throw new Exception($"Unknown prototype {prototype}");
            }
        }

        /// <summary>
        /// Free gives "Free Antivirus"; every other license type gives "Antivirus Pro".
        /// </summary>
        private static string GetDisplayName(string name, LicenseType licenseType) =>
            licenseType == LicenseType.Free ? "Free " + name : name + " Pro";

        /// <summary>
        /// The resource key is the prototype name plus MarketingText, e.g. "VpnMarketingText";
        /// GetString returns null when no such resource exists.
        /// </summary>
        private static string GetMarketingText(AppPrototype appPrototype) =>
            Resources.ResourceManager.GetString(appPrototype + "MarketingText");
    }
}
