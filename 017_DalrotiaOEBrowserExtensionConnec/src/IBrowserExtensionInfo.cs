/*
 * Declares installed checks, either overall or for one given browser.
 */
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.BrowserExtensionConnector
{
    public interface IBrowserExtensionInfo
    {
        bool IsInstalled();
        bool IsInstalled(Browser browser);
    }
}
