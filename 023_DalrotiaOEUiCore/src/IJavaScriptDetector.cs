/*
 * Lists the names of the Internet Settings zones in which JavaScript is enabled.
 */
using System.Collections.Generic;

namespace Dalrotia.OE.UiCore
{
    public interface IJavaScriptDetector
    {
        IEnumerable<string> GetInternetSettingsZonesJavascriptIsEnabled();
    }
}
