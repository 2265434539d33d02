/*
 * Writes a per-process value under the current user's FEATURE_BROWSER_EMULATION registry key,
 * which chooses the rendering mode of the embedded web browser control. The value comes from the
 * installed Internet Explorer version reported by IBrowserInfo and is turned into a number by
 * ConvertToEmulationVersion, with 8000 used when no version is known. Registry failures are
 * logged, not thrown.
 */
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Microsoft.Win32;
using RegistryView = Dalrotia.OE.WinCore.Interface.RegistryView;
using System;

namespace Dalrotia.OE.Systray
{
    /// <summary>
    /// The web browser control utilities.
    /// </summary>
    public class WebBrowserControlUtilities
    {
        private const string WebBrowserControlFeatureKey = @"SOFTWARE\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION";

        private readonly IRegistryAccess registryAccess;

        private readonly IBrowserInfo browserInfo;

        private readonly WinCore.Lazy<ILogger> logger = new WinCore.Lazy<ILogger>(WinCore.LoggerFacade.GetCurrentClassLogger);

        /// <summary>
        /// Initializes a new instance of the <see cref="WebBrowserControlUtilities"/> class.
        /// </summary>
        public WebBrowserControlUtilities(IRegistryAccess registryAccess, IBrowserInfo browserInfo)
        {
            this.registryAccess = registryAccess;
            this.browserInfo = browserInfo;
        }

        /// <summary>
        /// Updates the web browser version emulation for the process.
        /// </summary>
        /// <param name="processName">The process name.</param>
        public void UpdateBrowserEmulationVersion(string processName)
        {
            var version = GetInternetExplorerVersion();
            if(version == null)
            {
                this.logger.Value.Debug("Not possible to get IE version. Rendering engine of IE 8 will be used.");
                // 8000 is the same value ConvertToEmulationVersion gives for versions below 8.
                UpdateEmulatedRenderingVersion(processName, 8000);
                return;
            }

            int emulationVersion = ConvertToEmulationVersion(version);
            UpdateEmulatedRenderingVersion(processName, emulationVersion);
        }

        private void UpdateEmulatedRenderingVersion(string processName, int emulationVersion)
        {
            try
            {
                // Sets the hive on the shared registry accessor before each access, so the key is
                // always written under the current user.
                this.registryAccess.RegistryHive = RegistryHive.CurrentUser;
                // Creates the key first when it is missing so that SetValue has a key to write
                // into; both use the 64-bit registry view.
                if (!this.registryAccess.KeyExists(WebBrowserControlFeatureKey, RegistryView.Registry64))
                    this.registryAccess.CreateKey(WebBrowserControlFeatureKey, RegistryView.Registry64);
                this.registryAccess.SetValue(WebBrowserControlFeatureKey, processName, emulationVersion, RegistryView.Registry64);
            }
            catch (Exception ex)
            {
                this.logger.Value.Error(ex, "Not possible to set rendering engine of IE.");
            }
        }

        private Version GetInternetExplorerVersion()
        {
            var versionStr = this.browserInfo.GetVersionOf(Acp.Resources.ConnectServices.Browser.InternetExplorer);
            if(!string.IsNullOrEmpty(versionStr))
            {
                // Version's constructor throws on a string it cannot parse, and this call is
                // outside the try in UpdateEmulatedRenderingVersion, so such a string reaches the
                // caller of UpdateBrowserEmulationVersion.
                return new Version(versionStr);
            }

            return null;
        }

        private int ConvertToEmulationVersion(Version version)
        {
            // Only the major version counts: 11.0 gives 11 * 1000 + 1 = 11001.
            if(version.Major > 9)
                return version.Major * 1000 + 1;

            // Majors 8 and 9 give 8 * 1111 = 8888 and 9 * 1111 = 9999; anything below 8 falls
            // through to 8000.
            if(version.Major > 7)
                return version.Major * 1111;

            return 8000;
        }
    }
}
