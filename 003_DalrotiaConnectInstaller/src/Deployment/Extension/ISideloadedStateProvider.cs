/*
 * Reports whether an extension is sideloaded in Chrome or Firefox, looked up by that browser's
 * extension id.
 */
namespace Dalrotia.Connect.Installer.Deployment.Extension
{
    public interface ISideloadedStateProvider
    {
        bool IsSideloadedForChrome(string chromeExtensionId);

        bool IsSideloadedForFirefox(string firefoxExtensionId);
    }
}
