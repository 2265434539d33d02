/*
 * Declares one parameterless Enable operation that returns nothing.
 */
namespace Dalrotia.OE.ServiceHost
{
    public interface IBrowserExtensionStatusesRepositoryBuilder
    {
        void Enable();
    }
}
