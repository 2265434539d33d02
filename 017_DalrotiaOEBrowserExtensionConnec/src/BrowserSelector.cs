/*
 * Picks a browser executable path for the current Windows user. It checks, in a fixed order, which
 * known browser process the user already has running and returns that browser's path, falling back
 * to the user's default browser when none is running.
 */
namespace Dalrotia.OE.BrowserExtensionConnector
{
    using System.Security.Principal;

    using Dalrotia.OE.WinCore;
    using Dalrotia.OE.WinCore.Interface;
    using Dalrotia.OE.WinCore.Utility;

    public class BrowserSelector : IBrowserSelector
    {
        private const string ChromeProcessName = "chrome";

        private const string FirefoxProcessName = "firefox";

        private const string InternetExplorerProcessName = "iexplore";

        private readonly IProcess process;

        public BrowserSelector(IProcess process)
        {
            this.process = process;
        }

        public string GetBrowserPath()
        {
            // The order of these checks sets priority: if Chrome and Firefox both run for this
            // user, Chrome's path is returned.
            if (this.process.ProcessExistsForUser(ChromeProcessName, WindowsIdentity.GetCurrent()))
            {
                return BrowserInfo.Instance.GetExecutablePathOf(Browser.GoogleChrome);
            }

            if (this.process.ProcessExistsForUser(FirefoxProcessName, WindowsIdentity.GetCurrent()))
            {
                return BrowserInfo.Instance.GetExecutablePathOf(Browser.Firefox);
            }

            if (this.process.ProcessExistsForUser(InternetExplorerProcessName, WindowsIdentity.GetCurrent()))
            {
                return BrowserInfo.Instance.GetExecutablePathOf(Browser.InternetExplorer);
            }

            // Reached only when none of the three processes runs for the user.
            return DefaultBrowser.Instance.GetExecutablePath(WindowsIdentity.GetCurrent());
        }
    }
}
