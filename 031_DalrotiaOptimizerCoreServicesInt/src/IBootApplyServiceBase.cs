/*
 * Shared boot apply contract that starts an optimization, cancels it, or polls its status.
 */
using Dalrotia.Optimizer.Common.Library;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
	public interface IBootApplyServiceBase
	{
		DefaultResponse Optimize(BootApplyOptimizeArgs args);

		DefaultResponse Cancel();

		BootOptimizerCommandStatusResponse GetStatus();
	}
}
