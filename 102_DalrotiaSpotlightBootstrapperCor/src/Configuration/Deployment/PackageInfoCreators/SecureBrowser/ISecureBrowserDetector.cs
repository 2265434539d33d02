/*
 * A single yes/no check of whether something is installed.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageInfoCreators.SecureBrowser
{
    public interface ISecureBrowserDetector
    {
        bool IsInstalled();
    }
}
