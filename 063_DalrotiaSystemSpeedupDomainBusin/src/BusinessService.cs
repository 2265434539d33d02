using Dalrotia.SystemSpeedup.Infrastructure.Domain.Business;

namespace Dalrotia.SystemSpeedup.Domain.Business
{
    /// <summary>
    /// Service class  to get Business data
    /// </summary>
    internal class BusinessService : BusinessServiceBase
    {
    }
}
