/*
 * Public BusinessEntity wrapper over a RegistryScanResult data object, marked
 * ChangeTracking(false), which Module maps to IBoRegistryScanResult through a business factory.
 */
using Dalrotia.SystemSpeedup.Core.Host.Domain.Data;
using Dalrotia.SystemSpeedup.Infrastructure.Domain.Business;
namespace Dalrotia.SystemSpeedup.Core.Host.Domain.Business
{
    [ChangeTracking(false)]
    public class BoRegistryScanResult : BusinessEntity<RegistryScanResult>, IBoRegistryScanResult
    {
        public BoRegistryScanResult() { }
        public BoRegistryScanResult(RegistryScanResult poco) : base(poco) { }
    }
}
