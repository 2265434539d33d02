/*
 * A single yes/no query of whether the UI is currently open.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageFilters
{
    public interface ISpotlightUiDetector
    {
        bool IsSpotlightUiOpen();
    }
}
