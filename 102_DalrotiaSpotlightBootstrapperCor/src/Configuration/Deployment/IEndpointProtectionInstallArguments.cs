/*
 * Produces the install argument string for a given backend environment.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment
{
    public interface IEndpointProtectionInstallArguments
    {
        string For( BackendEnvironment environment );
    }
}
