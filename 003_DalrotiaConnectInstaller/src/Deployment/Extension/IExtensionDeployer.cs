/*
 * Deploys a browser extension described by its extension info.
 */
namespace Dalrotia.Connect.Installer.Deployment.Extension
{
    public interface IExtensionDeployer
    {
        void Deploy(IBrowserExtensionInfo browserExtensionInfo);
    }
}
