/*
 * Adds an overload taking a download source. The shown implementation routes the environment-only
 * overload through it with an empty source.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.Download
{
    public interface ISpotlightDownloadInfoProvider : IDownloadInfoProvider
    {
        DownloadInfo GetDownloadInfo( BackendEnvironment environment, string downloadSource );
    }
}
