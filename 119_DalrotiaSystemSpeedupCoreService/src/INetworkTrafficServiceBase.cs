/*
 * Network traffic contract: start measuring and read the status, and on the client receive the
 * calculated traffic by event.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface INetworkTrafficServiceBase
    {
        DefaultResponse StartGetNetworkTraffic();

        NetworkTrafficResponse GetStatusNetworkTraffic();
    }

    public interface INetworkTrafficServiceClient : INetworkTrafficServiceBase
    {
        event System.Action<NetworkTrafficResponse> OnTrafficCalculated;
    }
}
