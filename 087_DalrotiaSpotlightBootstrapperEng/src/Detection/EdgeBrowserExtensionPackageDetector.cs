/*
 * Decides whether an Edge extension is installed by reading the update_url value under the
 * machine-wide Edge extension key for the given ID. Only an exact match with the Edge add-ons
 * store update address counts.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.WindowsRegistry;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Detection
{
    public class EdgeBrowserExtensionPackageDetector : IPackageDetector
    {
        private readonly string _extensionId;
        private readonly IRegistry _registry;

        public EdgeBrowserExtensionPackageDetector(string extensionId, IRegistry registry)
        {
            _extensionId = extensionId;
            _registry = registry;
        }

        public PackageState Detect()
        {
            var installPath = _registry.Read($@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Edge\Extensions\{_extensionId}",
                "update_url", (string)null);

            // The comparison is ordinal and case-sensitive; any other value, including the null
            // passed as fallback, yields NotInstalled.
            return installPath == "https://edge.microsoft.com/extensionwebstorebase/v1/crx"
                ? PackageState.Installed()
                : PackageState.NotInstalled();
        }
    }
}
