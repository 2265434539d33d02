/*
 * Creates a service installer for one service model and communicator.
 */
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
    public interface IServiceInstallerFactory
    {
        IServiceInstaller Create(ServiceModel serviceModel, ICommunicator communicator);
    }
}
