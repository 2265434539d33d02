/*
 * Defines the contract for a client connection service: handlers are notified when a connection is
 * established or lost, and it is started and stopped through explicit init and deinit calls.
 */
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Interface;

namespace Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes
{
    /// <summary>
    /// Takes no arguments, so handlers learn only which event fired.
    /// </summary>
    public delegate void ClientConnectionStatusChangeEventHandler();

    public interface IClientConnectionService
    {
        event ClientConnectionStatusChangeEventHandler OnClientConnectionEstablished;
        event ClientConnectionStatusChangeEventHandler OnClientConnectionLost;

        DefaultResponse InitClientConnectionService();
        void DeinitClientConnectionService();
    }
}
