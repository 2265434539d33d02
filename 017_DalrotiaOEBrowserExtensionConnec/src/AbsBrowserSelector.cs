/*
 * Decides whether the Abs browser extension is usable in Chrome or Firefox. It combines a check
 * that the extension's directory exists with the browser's own compatibility and activation
 * checks, all reached through injected wrappers.
 */
using System.Linq;
using Dalrotia.OE.WinCore.Interface;
using Browser = Dalrotia.OE.WinCore.Interface.Browser;

namespace Dalrotia.OE.BrowserExtensionConnector
{
    public class AbsBrowserSelector : IAbsBrowserSelector
    {
        private readonly ISystemIOWrapper systemIoWrapper;
        private readonly IChromeProductInfo chromeProductInfo;
        private readonly IFirefoxProductInfo firefoxProductInfo;

        public AbsBrowserSelector(ISystemIOWrapper systemIoWrapper, IChromeProductInfo chromeProductInfo,
            IFirefoxProductInfo firefoxProductInfo)
        {
            this.systemIoWrapper = systemIoWrapper;
            this.firefoxProductInfo = firefoxProductInfo;
            this.chromeProductInfo = chromeProductInfo;
        }

        public bool AbsExtensionInstalledForBrowser(Browser browser)
        {
            if (browser == Browser.GOOGLECHROME)
            {
                // Every id in ChromeAbsIds goes to both the path lookup and the activation check.
                // Because the && chain stops at the first false, compatibility and activation are
                // queried only when the directory exists.
                return systemIoWrapper.DirectoryExists(chromeProductInfo.GetGoogleChromeExtensionPath(AbsProductInfo.ChromeAbsIds)) &&
                       chromeProductInfo.IsAbsCompatible() && chromeProductInfo.IsExtensionActive(AbsProductInfo.ChromeAbsIds);
            }
            // Any browser other than Chrome or Firefox yields false. Firefox activation uses only
            // the first FirefoxAbsIds entry, and First throws if that list is empty.
            return browser == Browser.MOZILLAFIREFOX && ((systemIoWrapper.DirectoryExists(firefoxProductInfo.GetAbsExtensionPath()) && firefoxProductInfo.IsAbsCompatible() && firefoxProductInfo.IsExtensionActive(AbsProductInfo.FirefoxAbsIds.First())));
        }
    }
}
