/*
 * Declares a per-browser check for whether the ABS extension is installed.
 */
namespace Dalrotia.OE.BrowserExtensionConnector
{
    using Dalrotia.OE.WinCore.Interface;

    public interface IAbsBrowserSelector
    {
        bool AbsExtensionInstalledForBrowser(Browser browser);
    }
}
