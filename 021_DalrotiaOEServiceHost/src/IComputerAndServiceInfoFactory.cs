/*
 * Creates ComputerAndServicesInfo instances describing the computer and its services.
 */
namespace Dalrotia.OE.ServiceHost
{
    public interface IComputerAndServiceInfoFactory
    {
        ComputerAndServicesInfo CreateComputerAndServicesInfo();
    }
}
