/*
 * Wraps a BootOptimizeResult data object as a BusinessEntity marked ChangeTracking(false). It is
 * created empty or around an existing data object passed to the base.
 */
using Dalrotia.SystemSpeedup.Core.Host.Domain.Data;
using Dalrotia.SystemSpeedup.Infrastructure.Domain.Business;
namespace Dalrotia.SystemSpeedup.Core.Host.Domain.Business
{
    [ChangeTracking(false)]
    class BoBootOptimizeResult : BusinessEntity<BootOptimizeResult>, IBoBootOptimizeResult
    {
        public BoBootOptimizeResult() { }
        public BoBootOptimizeResult(BootOptimizeResult poco) : base(poco) { }
    }
}
