/*
 * Declares a single parameterless Update call that returns nothing.
 */
namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    public interface IBackendDeviceUpdater
    {
        void Update();
    }
}
