// RepairService's constructor, declared nowhere (its readonly _repairFeatures is read by StartRepair and set by
// nothing): the licence features a repair needs. The host registers one repair for all cleaners and one under each
// cleaner's name (the client's Junk/Registry/Privacy repair proxies ask for those); each runs the worker on the snapshot.
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public partial class RepairService
    {
        public RepairService(LicenseFeature[] repairFeatures)
        {
            _repairFeatures = repairFeatures;
        }

        /// <summary>The licence feature that allows repairing a cleaner's results; all three for the repair of every cleaner.</summary>
        public static LicenseFeature[] FeaturesOf(CleanerName? cleaner)
        {
            switch (cleaner)
            {
                case CleanerName.Junk: return new[] { LicenseFeature.RepairJunk };
                case CleanerName.Registry: return new[] { LicenseFeature.RepairRegistry };
                case CleanerName.Privacy: return new[] { LicenseFeature.RepairPrivacy };
                default: return new[] { LicenseFeature.RepairJunk, LicenseFeature.RepairRegistry, LicenseFeature.RepairPrivacy };
            }
        }
    }
}
