/*
 * A single yes/no check of whether something is installed.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.Legacy
{
    public interface ILegacyAVDetector
    {
        bool IsInstalled();
    }
}
