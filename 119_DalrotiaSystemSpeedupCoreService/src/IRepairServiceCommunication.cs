namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    using Infrastructure.Communication.Interface;

    /// <summary>
    /// Polls the status of every repair item from the host.
    /// </summary>
    public interface IRepairServiceCommunication : IRepairServiceBase
    {
        //   Queries status for all the items from service.
        RepairStatusResponse GetStatus();
    }
}
