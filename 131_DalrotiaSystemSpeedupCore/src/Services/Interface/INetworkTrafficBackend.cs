/*
 * Returns the current network traffic as one NetworkTraffic value.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface INetworkTrafficBackend
    {
        NetworkTraffic GetNetworkTraffic();
    }
}
