/*
 * Generic start, cancel and status contract. Targs must derive from MasterServiceStartArgs, and
 * Tstatistics sets the statistics type inside the status response.
 */
using Dalrotia.Optimizer.Core.Infrastructure.InterProcessCommunication;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    public interface IMasterService<Targs, Tstatistics> 
        where Targs : MasterServiceStartArgs
	{
        DefaultResponse Start(Targs args);

		DefaultResponse Cancel();

		MasterServiceStatusResponse<Tstatistics> GetStatus();
	}
}
