/*
 * Maps a backend environment to the DownloadInfo that describes what to fetch.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.Download
{
    public interface IDownloadInfoProvider
    {
        DownloadInfo GetDownloadInfo( BackendEnvironment environment );
    }
}
