/*
 * Contract for building the device ID and service-status snapshot.
 */
namespace Dalrotia.OE.ServiceHost
{
    public interface IComputerAndServiceInfoFactory
    {
        ComputerAndServicesInfo CreateComputerAndServicesInfo();
    }
}
