/*
 * Creates IApplicationInstaller instances through a parameterless Create method.
 */
namespace Dalrotia.OE.ServiceHost
{
    public interface IApplicationInstallerFactory
    {
        IApplicationInstaller Create();
    }
}
