/*
 * A single yes/no check of whether something is installed.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageDetectors
{
    public interface ISpotlightDetector
    {
        bool IsInstalled();
    }
}
