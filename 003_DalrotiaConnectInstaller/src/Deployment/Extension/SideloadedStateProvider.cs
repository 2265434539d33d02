/*
 * Reports an extension as sideloaded when its file exists in the browser's sideload directory. The
 * file name is the same <id>.json or <id>.xpi that the deployers copy there.
 */
using System.IO;

namespace Dalrotia.Connect.Installer.Deployment.Extension
{
    public class SideloadedStateProvider : ISideloadedStateProvider
    {
        public bool IsSideloadedForChrome(string chromeExtensionId)
        {
            return File.Exists($"{BrowserInfo.Chrome.ExtensionSideloadPath}/{chromeExtensionId}.json");
        }

        public bool IsSideloadedForFirefox(string firefoxExtensionId)
        {
            return File.Exists($"{BrowserInfo.FireFox.ExtensionSideloadPath}/{firefoxExtensionId}.xpi");
        }
    }
}
