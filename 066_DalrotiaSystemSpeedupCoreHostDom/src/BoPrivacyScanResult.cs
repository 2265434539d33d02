/*
 * Wraps a PrivacyScanResult data object as a BusinessEntity marked ChangeTracking(false), exposed
 * as IBoPrivacyScanResult and created empty or from an existing data object.
 */
using Dalrotia.SystemSpeedup.Core.Host.Domain.Data;
using Dalrotia.SystemSpeedup.Infrastructure.Domain.Business;
namespace Dalrotia.SystemSpeedup.Core.Host.Domain.Business
{
    [ChangeTracking(false)]
    class BoPrivacyScanResult : BusinessEntity<PrivacyScanResult>, IBoPrivacyScanResult
    {
        public BoPrivacyScanResult() { }
        public BoPrivacyScanResult(PrivacyScanResult poco) : base(poco) { }
    }
}
