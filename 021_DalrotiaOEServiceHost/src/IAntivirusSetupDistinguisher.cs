/*
 * Tells whether the setup file at the given path is a web loader.
 */
namespace Dalrotia.OE.ServiceHost
{
    public interface IAntivirusSetupDistinguisher
    {
        bool IsWebloader(string pathToSetup);
    }
}
