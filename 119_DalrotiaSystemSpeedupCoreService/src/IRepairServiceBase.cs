/*
 * Repair contract: start from arguments, cancel, and read RepairStatusResponse.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IRepairServiceBase
    {
        DefaultResponse StartRepair(RepairStartRepairArgs args);

        DefaultResponse CancelRepair();

        RepairStatusResponse GetStatus();
    }
}
