/*
 * Reads the boot time history for the given arguments, and the current system state.
 */
using Dalrotia.Optimizer.Common.Library;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
	public interface IBootTimeServiceBase
	{
		BootTimeGetHistoryResponse GetHistory(BootTimeGetHistoryArgs args);

		BootTimeGetSystemStateResponse GetSystemState();
	}
}
