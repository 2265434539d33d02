/*
 * Copies the bundle id found by the legacy loader into the common registry under the name
 * BundleId. A null or empty id returns before the write, so the registry is left untouched and any
 * value already stored there is kept rather than cleared or overwritten.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Migration.ConnectClient.Utils.BundleIdImport
{
    [ExportEx(typeof(ILegacyBundleIdImporter))]
    public class LegacyBundleIdImporter : ILegacyBundleIdImporter
    {
        private readonly ICommonDalrotiaRegistry _registry;
        private readonly ILegacyBundleIdLoader _bundleIdLoader;

        public LegacyBundleIdImporter(ICommonDalrotiaRegistry registry, ILegacyBundleIdLoader bundleIdLoader)
        {
            _registry = registry;
            _bundleIdLoader = bundleIdLoader;
        }

        public void RunImport()
        {
            SetBundleId(_bundleIdLoader.GetLegacyBundleId());
        }

        private void SetBundleId(string bundleId)
        {
            if (string.IsNullOrEmpty(bundleId))
            {
                return;
            }

            _registry.Write("BundleId", bundleId);
        }
    }
}
