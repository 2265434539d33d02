/*
 * Declares the queries shared by every browser product type, and the install state they report,
 * which can also be Unknown or NoChange.
 */
using System.Collections.Generic;

namespace Dalrotia.OE.BrowserExtensionConnector
{
    public enum ExtensionInstallState
    {
        Unknown,
        Installed,
        NotInstalled,
        NoChange,
    }

    public interface IBrowserProductInfo
    {
        ExtensionInstallState ExtensionIsInstalled(List<string> extensionIds);
        bool IsAbsCompatible();
        string GetBrowserName();
    }
}
