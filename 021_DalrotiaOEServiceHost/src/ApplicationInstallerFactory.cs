using Dalrotia.OE.Communicator.Interface;

namespace Dalrotia.OE.ServiceHost
{
    /// <summary>
    /// The instance of the interface IApplicationInstaller has to be created for every setup in a queue
    /// So that an MEF import of IApplicationInstaller would return always the same instance. This class
    /// is used to create instances manually.
    /// </summary>
    public class ApplicationInstallerFactory : IApplicationInstallerFactory
    {
        /// <summary>
        /// Every call returns a separate installer, because each one keeps the state of a single
        /// package.
        /// </summary>
        public IApplicationInstaller Create(ICommunicator communicator)
        {
            return new ApplicationInstaller(communicator);
        }
    }
}
