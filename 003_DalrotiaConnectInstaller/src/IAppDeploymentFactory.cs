/*
 * Factory contract that creates an IAppDeployment for a given IAppInfo.
 */
namespace Dalrotia.Connect.Installer
{
    public interface IAppDeploymentFactory
    {
        IAppDeployment Create(IAppInfo appInfo);
    }
}
