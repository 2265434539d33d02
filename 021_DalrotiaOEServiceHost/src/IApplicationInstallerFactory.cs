/*
 * Creates an application installer bound to the given communicator.
 */
using Dalrotia.OE.Communicator.Interface;

namespace Dalrotia.OE.ServiceHost
{
    public interface IApplicationInstallerFactory
    {
        IApplicationInstaller Create(ICommunicator communicator);
    }
}
