/*
 * Declares one parameterless Update operation with no result.
 */
namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    public interface IBackendUserUpdater
    {
        void Update();
    }
}
