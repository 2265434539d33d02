/*
 * Client side of connections, which adds connecting with a timeout, disconnecting and a connected
 * check to service creation.
 */
using Dalrotia.Optimizer.Common.Library;
using Dalrotia.Optimizer.Core.Infrastructure.InterProcessCommunication;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    public interface IConnectionServiceClient : IConnectionServiceBase
    {
        DefaultResponse Connect(int timeout);

		DefaultResponse Disconnect();

		bool IsConnected();
    }
}
