/*
 * Holds each browser's bundle id and the system-wide directory for its sideloaded extension files.
 * The deployers write into these paths and SideloadedStateProvider checks them.
 */
namespace Dalrotia.Connect.Installer.Deployment.Extension
{
    public static class BrowserInfo
    {
        public static class FireFox
        {
            public static string AppBundleId => "org.mozilla.firefox";

            public static string ExtensionSideloadPath =>
                "/Library/Application Support/Mozilla/Extensions/{ec8030f7-c20a-464f-9b0e-13a3a9e97384}";
        }

        public static class Chrome
        { 
            public static string AppBundleId => "com.google.chrome";

            public static string ExtensionSideloadPath => "/Library/Application Support/Google/Chrome/External Extensions";
        }
    }
}
