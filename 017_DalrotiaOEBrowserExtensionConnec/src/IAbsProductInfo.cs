/*
 * Declares one method that returns a serial number string for a browser and a list of extension
 * ids.
 */
using System.Collections.Generic;

using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.BrowserExtensionConnector
{
    public interface IAbsProductInfo
    {
        string GetRandomSerialNumber(Browser browser, List<string> extensionIds);
    }
}
