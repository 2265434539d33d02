/*
 * Decides whether a Chrome extension is installed by reading the update_url value under the
 * machine-wide Chrome extension key for the given ID. Only an exact match with the Chrome Web
 * Store update address counts.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.WindowsRegistry;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Detection
{
    public class ChromeBrowserExtensionPackageDetector : IPackageDetector
    {
        private readonly string _extensionId;
        private readonly IRegistry _registry;

        public ChromeBrowserExtensionPackageDetector(string extensionId, IRegistry registry)
        {
            _extensionId = extensionId;
            _registry = registry;
        }

        public PackageState Detect()
        {
            var installPath = _registry.Read($@"HKEY_LOCAL_MACHINE\SOFTWARE\Google\Chrome\Extensions\{_extensionId}",
                "update_url", (string)null);

            // The comparison is ordinal and case-sensitive; any other value, including the null
            // passed as fallback, yields NotInstalled.
            return installPath == "https://clients2.google.com/service/update2/crx"
                ? PackageState.Installed()
                : PackageState.NotInstalled();
        }
    }
}
