/*
 * Two yes/no checks: installation state and whether a registry key is present.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageDetectors
{
    public interface IEndpointProtectionSdkDetector
    {
        bool IsInstalled();
        bool IsRegistryKeyPresent();
    }
}
