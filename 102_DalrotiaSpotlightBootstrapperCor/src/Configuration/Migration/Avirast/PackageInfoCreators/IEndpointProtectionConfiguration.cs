/*
 * Read-only quarantine directory and license file path of the endpoint protection product.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Migration.Avirast.PackageInfoCreators
{
    public interface IEndpointProtectionConfiguration
    {
        string QuarantineDirectory { get; }
        
        string EppLicenseFilePath { get; }
    }
}
