/*
 * Host side of boot apply, which adds per-item optimization and an Initialize call to the shared
 * contract.
 */
using Dalrotia.Optimizer.Common.Library;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
	public interface IBootApplyServiceHost : IBootApplyServiceBase
	{
		DefaultResponse OptimizeItem(BootApplyOptimizeItemArgs args);

		DefaultResponse Initialize(BootApplyInitializeArgs args);
	}
}
