/*
 * Contract for fetching an extension's stored serial value for one browser.
 */
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.BrowserExtension
{
    public interface IBrowserExtensionRandomSerialNumberProvider
    {
        string GetRandomSerialNumber(Browser browser, string extensionId);
    }
}
