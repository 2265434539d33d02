/*
 * Connection contracts: both roles share CreateService; the client connects with a timeout and
 * reports its state, while the host starts on a pipe name and stops.
 */
namespace Dalrotia.PrivacyPal.Core.Contracts
{
    public interface IConnectionServiceBase
    {
        ConnectionCreateServiceResponse CreateService(ConnectionCreateServiceArgs args);
    }

    public interface IConnectionServiceClient : IConnectionServiceBase
    {
        DefaultResponse Connect(int timeout);

        DefaultResponse Disconnect();

        bool IsConnected();
    }

    public interface IConnectionServiceHost : IConnectionServiceBase
    {
        DefaultResponse Start(ConnectionStartArgs args);

        DefaultResponse Stop();
    }
}
