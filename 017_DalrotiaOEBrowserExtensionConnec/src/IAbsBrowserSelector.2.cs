/*
 * Contract for checking per browser whether the Abs extension is installed.
 */
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.BrowserExtensionConnector
{
    public interface IAbsBrowserSelector
    {
        bool AbsExtensionInstalledForBrowser(Browser browser);
    }
}
