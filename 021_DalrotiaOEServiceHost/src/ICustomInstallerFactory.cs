/*
 * Creates a custom installer for one service model and communicator.
 */
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
    public interface ICustomInstallerFactory
    {
        ICustomInstaller Create(ServiceModel serviceModel, ICommunicator communicator);
    }
}
