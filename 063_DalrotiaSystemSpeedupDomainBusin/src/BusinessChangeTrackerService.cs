using Dalrotia.SystemSpeedup.Infrastructure.Domain.Business;

namespace Dalrotia.SystemSpeedup.Domain.Business
{
    /// <summary>
    /// This class will manage map the events notifications originating from the Data layer
    /// to the correct action inside the presentation layer 
    /// </summary>
    internal class BusinessChangeTrackerService : Dalrotia.SystemSpeedup.Infrastructure.Domain.Business.BusinessChangeTrackerService
    {
    }
}
