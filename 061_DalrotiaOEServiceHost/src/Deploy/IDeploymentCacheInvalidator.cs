/*
 * Defines a single operation that cleans up cached deployments.
 */
namespace Dalrotia.OE.ServiceHost.Deploy
{
    public interface IDeploymentCacheInvalidator
    {
        void CleanupDeployments();
    }
}
