/*
 * Writes a configuration file through Generate and reports its location through GetPath.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment
{
    public interface IEndpointProtectionSdkConfigFile
    {
        void Generate();
        string GetPath();
    }
}
