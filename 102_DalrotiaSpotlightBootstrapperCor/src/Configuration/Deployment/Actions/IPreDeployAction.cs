/*
 * Single-step contract that each pre-deploy action shown here implements through Execute.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.Actions
{
    public interface IPreDeployAction
    {
        void Execute();
    }
}
