/*
 * Declares a single call that returns a browser executable path as a string.
 */
namespace Dalrotia.OE.BrowserExtensionConnector
{
    public interface IBrowserSelector
    {
        string GetBrowserPath();
    }
}
