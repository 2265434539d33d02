/*
 * Extends product info with Firefox and Chrome extension ids, a Firefox-only download URI, and a
 * per-browser check of whether installation is possible.
 */
using System;

namespace Dalrotia.Connect.Installer.Deployment.Extension
{
    public interface IBrowserExtensionInfo : IProductInfo
    {
        string FirefoxExtensionId { get; }

        Uri FirefoxExtensionDownloadUri { get; }

        string ChromeExtensionId { get; }

        bool CanBeInstalledForChrome();

        bool CanBeInstalledForFirefox();
    }
}
