/*
 * Creates a custom installer for a given service model.
 */
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
    public interface ICustomInstallerFactory
    {
        ICustomInstaller Create(ServiceModel serviceModel);
    }
}
