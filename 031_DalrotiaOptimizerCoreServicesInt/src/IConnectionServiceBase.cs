/*
 * Shared connection contract, which creates a service from the given arguments and returns a typed
 * response.
 */
using Dalrotia.Optimizer.Core.Infrastructure.InterProcessCommunication;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
	public interface IConnectionServiceBase
	{
		ConnectionCreateServiceResponse CreateService(ConnectionCreateServiceArgs args);
	}
}
