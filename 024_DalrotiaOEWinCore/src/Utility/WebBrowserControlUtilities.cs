/*
 * Writes a browser emulation value for Dalrotia.Systray.exe under the Internet Explorer
 * FEATURE_BROWSER_EMULATION key, derived from the installed Internet Explorer version. The
 * constructor points the registry accessor at LocalMachine; SetBrowserEmulationValue can switch it
 * to CurrentUser, then ensures the key exists in the 32-bit view and writes the value.
 */
using Dalrotia.OE.WinCore.Interface;

using Browser = Dalrotia.Acp.Resources.ConnectServices.Browser;
namespace Dalrotia.OE.WinCore.Utility
{
    public class WebBrowserControlUtilities
    {
        private const string WebBrowserControlFeatureKey = @"SOFTWARE\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION";
        private readonly IRegistryAccess registryAccess;
        private readonly IBrowserInfo browserInfo;

        public WebBrowserControlUtilities(IRegistryAccess registryAccess, IBrowserInfo browserInfo)
        {
            this.registryAccess = registryAccess;
            this.browserInfo = browserInfo;

            registryAccess.RegistryHive = Microsoft.Win32.RegistryHive.LocalMachine;
        }

        public void SetBrowserEmulationValue(bool currentUser)
        {
            if (currentUser)
            {
                registryAccess.RegistryHive = Microsoft.Win32.RegistryHive.CurrentUser;
            }

            var ie11VersionString = browserInfo.GetVersionOf(Browser.InternetExplorer);
            // With no version string nothing is written; a malformed string makes the
            // System.Version constructor throw.
            if (string.IsNullOrEmpty(ie11VersionString))
            {
                return;
            }

            var ie11Version = new System.Version(ie11VersionString);
            var emulationVersion = ConvertToEmulationVersion(ie11Version);

            CreateFeatureBrowserEmulationKey();
            registryAccess.SetValue(WebBrowserControlFeatureKey, "Dalrotia.Systray.exe", emulationVersion, RegistryView.Registry32);
        }

        private void CreateFeatureBrowserEmulationKey()
        {
            if (!registryAccess.KeyExists(WebBrowserControlFeatureKey, RegistryView.Registry32))
            {
                registryAccess.CreatePath(WebBrowserControlFeatureKey, RegistryView.Registry32);
            }
        }

        /// <summary>
        /// Majors above 9 give major*1000+1, e.g. 11 gives 11001; 8 and 9 give the major repeated
        /// four times, e.g. 9 gives 9999; anything lower gives 7000.
        /// </summary>
        private int ConvertToEmulationVersion(System.Version version)
        {
            if (version.Major > 9)
            {
                return version.Major * 1000 + 1;
            }

            if (version.Major > 7)
            {
                return version.Major * 1111;
            }

            return 7000;
        }
    }
}
