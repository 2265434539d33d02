/*
 * Returns current network traffic as one NetworkTraffic value.
 */
namespace Dalrotia.Optimizer.Core.Services.Interface
{
    public interface INetworkTrafficBackend
    {
        NetworkTraffic      GetNetworkTraffic();
    }
}
