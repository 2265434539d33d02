/*
 * A single yes/no query of whether deployment has already happened.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageDetectors
{
    public interface IDeploymentDetector
    {
        bool IsAlreadyDeployed();
    }
}
