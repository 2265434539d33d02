/*
 * Extends the shared browser product contract with Chrome queries keyed by a list of extension
 * ids: a three-valued active state, an extension path and a database file path.
 */
using System.Collections.Generic;

using Microsoft.Win32;

namespace Dalrotia.OE.BrowserExtensionConnector
{
    public enum ExtensionActiveState
    {
        Unknown,
        Active,
        NotActive,
    }

    public interface IChromeProductInfo : IBrowserProductInfo
    {
        ExtensionActiveState IsExtensionActive(List<string> extensionIds);
        string GetGoogleChromeExtensionPath(List<string> extensionIds);
        string GetPathToDataBaseFile(List<string> extensionIds);
    }
}
