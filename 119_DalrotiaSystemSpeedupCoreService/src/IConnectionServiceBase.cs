/*
 * Connection contract in which both sides create services; the client starts the host, connects
 * with a timeout, disconnects and checks the link, while the host starts from arguments and stops.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IConnectionServiceBase
    {
        ConnectionCreateServiceResponse CreateService(ConnectionCreateServiceArgs args);
    }

    public interface IConnectionServiceClient : IConnectionServiceBase
    {
        DefaultResponse StartHost(int timeout);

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
