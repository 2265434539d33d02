/*
 * A yes/no check whose true result makes several pre-deploy actions return early.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.Legacy
{
    public interface IConnectClientDetector
    {
        bool IsInstalled();
    }
}
