/*
 * Declares installation checks, both overall and for one browser, and the actions a browser run
 * can request.
 */
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore;

namespace Dalrotia.OE.BrowserExtensionConnector
{
    public interface ISafeSearchProductInfo
    {
        bool IsInstalled();
        bool IsInstalled(Browser browser);
    }

    public enum RunBrowserAction
    {
        OpenSafeSearch,
        OpenConfiguration
    }
}
