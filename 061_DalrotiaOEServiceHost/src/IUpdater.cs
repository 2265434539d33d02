/*
 * Applies an update from a package path with a parameter string.
 */
namespace Dalrotia.OE.ServiceHost
{
    public interface IUpdater
    {
        void ApplyUpdate(string pathToPackage, string parameters);
    }
}
