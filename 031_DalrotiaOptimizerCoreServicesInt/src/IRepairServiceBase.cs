/*
 * Starts a repair with arguments, cancels it, or reads its status.
 */
namespace Dalrotia.Optimizer.Core.Services.Interface
{
	public interface IRepairServiceBase
	{
		DefaultResponse StartRepair(RepairStartRepairArgs args);

		DefaultResponse CancelRepair();

		RepairStatusResponse GetStatus();
	}
}
