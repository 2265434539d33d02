/*
 * A read-only flag telling whether installation happened in the current session.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageInfoCreators.SecureBrowser
{
    public interface ISecureBrowserInstallationResult
    {
        bool WasInstalledInCurrentSession { get; }
    }
}
