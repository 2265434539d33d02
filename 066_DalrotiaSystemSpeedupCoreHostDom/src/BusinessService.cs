/*
 * Empty subclass of BusinessServiceBase that Module registers as the IBusinessService singleton.
 */
using Dalrotia.SystemSpeedup.Infrastructure.Domain.Business;

namespace Dalrotia.SystemSpeedup.Core.Host.Domain.Business
{
    class BusinessService : BusinessServiceBase
    {
    }
}
