/*
 * Exposes a service status provider container through a read-only property.
 */
namespace Dalrotia.OE.ServiceHost
{
    public interface IServiceStatusProviderContainerFactory
    {
        IServiceStatusProviderContainer ServiceStatusProviderContainer { get; }
    }
}
