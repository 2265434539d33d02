/*
 * Contract for getting the antivirus installer's download information for one backend environment.
 */
#region

using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;

#endregion

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment
{
    public interface IAntivirusDownloadInfoProvider
    {
        DownloadInfo GetDownloadInfo(BackendEnvironment environment);
    }
}
