/*
 * Reports whether the SafeSearch extension is installed in Chrome or Firefox. It passes fixed id
 * lists to browser product-info objects and treats only the Installed state as installed. The
 * shared instance is created lazily from the product-info objects held by the AbsProductInfo
 * singleton, and the setter lets another implementation replace it.
 */
using System.Collections.Generic;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.BrowserExtensionConnector
{
    public class SafeSearchProductInfo : IBrowserExtensionInfo
    {
        private static IBrowserExtensionInfo instance;
        private readonly IChromeProductInfo chromeProductInfo;
        private readonly IFirefoxProductInfo firefoxProductInfo;

        public SafeSearchProductInfo(IChromeProductInfo chromeProductInfo, IFirefoxProductInfo firefoxProductInfo)
        {
            this.chromeProductInfo = chromeProductInfo;
            this.firefoxProductInfo = firefoxProductInfo;
        }

        /// <summary>
        /// Candidate Chrome ids, passed together to a single ExtensionIsInstalled call.
        /// </summary>
        internal static readonly List<string> ChromeSafeSearchIds = new List<string>
        {
            "hhpgadhoaeeimfflbdblegoagbgndhbk",
            "codaabjalkjpinfapkbgnkpifdippeko",
            "lokcamopnadffjhpfankllojpkppacpb",
            "kmdejiiljjnlplpgmjajmclfbhdlpbhb",
            "ldmiahjidflgnbiadknkmaimfpjkelng",
            "ffalmjohbhdhlkajphgkhloccibhmoog",
            "plgjnighgeebiaalpbkmcbbiihegpbbp",
            "eglgfnfolcgijipffhlhbbnefdcbjbml",
        };

        internal static readonly List<string> FirefoxSafeSearchId = new List<string>
        {
            "safesearch@dalrotia.com"
        };

        public static IBrowserExtensionInfo Instance
        {
            // The default instance is built only on the first read while none is set, so
            // AbsProductInfo.Instance is touched only then.
            get { return instance ?? (instance = new SafeSearchProductInfo(AbsProductInfo.Instance.ChromeProductInfo, AbsProductInfo.Instance.FirefoxProductInfo)); }
            // Assigning null makes the next read build a fresh default instance.
            set { instance = value; }
        }

        public bool IsInstalled(Browser browser)
        {
            // Every state other than Installed counts as not installed.
            if (browser == Browser.GOOGLECHROME) return chromeProductInfo.ExtensionIsInstalled(ChromeSafeSearchIds) == ExtensionInstallState.Installed;
            return browser == Browser.MOZILLAFIREFOX && firefoxProductInfo.ExtensionIsInstalled(FirefoxSafeSearchId) == ExtensionInstallState.Installed;
        }

        public bool IsInstalled()
        {
            // True if either browser reports Installed. Chrome is checked first, and Firefox is
            // not queried when Chrome already reports Installed.
            return chromeProductInfo.ExtensionIsInstalled(ChromeSafeSearchIds) == ExtensionInstallState.Installed || firefoxProductInfo.ExtensionIsInstalled(FirefoxSafeSearchId) == ExtensionInstallState.Installed;
        }
    }
}
