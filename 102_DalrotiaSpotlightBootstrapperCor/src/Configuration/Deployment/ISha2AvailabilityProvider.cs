/*
 * A yes/no flag the download providers use to choose URLs and file names.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment
{
    public interface ISha2AvailabilityProvider
    {
        bool IsAvailable();
    }
}
