/*
 * Starts collecting network traffic and polls its typed status.
 */
namespace Dalrotia.Optimizer.Core.Services.Interface
{
    public interface INetworkTrafficServiceBase
    {
        DefaultResponse StartGetNetworkTraffic();

        NetworkTrafficResponse GetStatusNetworkTraffic();
    }
}
