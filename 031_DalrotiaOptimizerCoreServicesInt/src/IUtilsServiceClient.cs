/*
 * Client side, which adds ExecuteAsAdmin, taking execution arguments, to the shared utility calls.
 */
using Dalrotia.Optimizer.Core.Infrastructure.InterProcessCommunication;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
	public interface IUtilsServiceClient : IUtilsServiceBase
	{
	    DefaultResponse ExecuteAsAdmin(UtilsExecutionArgs args);
	}
}
