/*
 * Subclasses the infrastructure BusinessChangeTrackerService unchanged, so Module can register a
 * type from this assembly.
 */
using Dalrotia.SystemSpeedup.Infrastructure.Domain.Business;
namespace Dalrotia.SystemSpeedup.Core.Host.Domain.Business
{
    class BusinessChangeTrackerService : global::Dalrotia.SystemSpeedup.Infrastructure.Domain.Business.BusinessChangeTrackerService
    {
    }
}
