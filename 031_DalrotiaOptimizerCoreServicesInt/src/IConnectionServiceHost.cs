/*
 * Host side of connections, which adds Start with arguments and Stop to service creation.
 */
using Dalrotia.Optimizer.Common.Library;
using Dalrotia.Optimizer.Core.Infrastructure.InterProcessCommunication;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    public interface IConnectionServiceHost : IConnectionServiceBase
    {
		DefaultResponse Start(ConnectionStartArgs args);

		DefaultResponse Stop();
    }
}
