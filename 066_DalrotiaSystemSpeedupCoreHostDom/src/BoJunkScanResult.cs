/*
 * Wraps a JunkScanResult data object as a BusinessEntity marked ChangeTracking(false). It is
 * created empty or from an existing data object passed to the base.
 */
using Dalrotia.SystemSpeedup.Core.Host.Domain.Data;
using Dalrotia.SystemSpeedup.Infrastructure.Domain.Business;
namespace Dalrotia.SystemSpeedup.Core.Host.Domain.Business
{
    [ChangeTracking(false)]
    class BoJunkScanResult : BusinessEntity<JunkScanResult>, IBoJunkScanResult
    {
        public BoJunkScanResult() { }
        public BoJunkScanResult(JunkScanResult poco) : base(poco) { }
    }
}
