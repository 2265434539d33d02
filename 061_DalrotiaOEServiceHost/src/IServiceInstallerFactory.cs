using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
    public interface IServiceInstallerFactory
    {
        /// <summary>
        /// Service being null or unknown, this will return null.
        /// </summary>
        IServiceInstaller Create(ServiceModel serviceModel);
    }
}
