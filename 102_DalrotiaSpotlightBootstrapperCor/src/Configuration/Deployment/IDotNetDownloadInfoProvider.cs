/*
 * Contract for getting the .NET Framework installer's download information for one backend
 * environment.
 */
#region

using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;

#endregion

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment
{
    public interface IDotNetDownloadInfoProvider
    {
        DownloadInfo GetDownloadInfo(BackendEnvironment environment);
    }
}
