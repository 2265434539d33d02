/*
 * Finds the bundle id for the current setup and classifies the bundle from it. The id parsed from
 * the setup file name info wins, and the registry "BundleId" value is used only when that id is
 * null or empty.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using DryIocAttributes;
using System.Linq;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    [ExportEx(typeof(IBundleDetailsProvider))]
    public class BundleDetailsProvider : IBundleDetailsProvider
    {
        private readonly string[] _softwareUpdaterBundleIds = { "swu", "swoe0" };

        private readonly ISetupFileNameInfoProvider _setupFileNameInfoProvider;
        private readonly ICommonDalrotiaRegistry _registry;

        public BundleDetailsProvider(ISetupFileNameInfoProvider setupFileNameInfoProvider, ICommonDalrotiaRegistry registry)
        {
            _setupFileNameInfoProvider = setupFileNameInfoProvider;
            _registry = registry;
        }

        public string GetBundleId()
        {
            var bundleId = _setupFileNameInfoProvider.SetupFileNameInfo.BundleId;

            if (!string.IsNullOrEmpty(bundleId))
            {
                return bundleId;
            }

            return _registry.Read("BundleId", string.Empty);
        }

        public BundleType GetBundleType()
        {
            // The id is compared case-insensitively with the ids above. "SWU" or "swoe0" give
            // SoftwareUpdater, and an empty or unknown id gives Default.
            return _softwareUpdaterBundleIds.Any(bundleId => bundleId.Equals(GetBundleId(), System.StringComparison.OrdinalIgnoreCase)) ?
                BundleType.SoftwareUpdater : BundleType.Default;
        }
    }
}
