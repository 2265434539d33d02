/*
 * Contract for getting the VPN installer's download information for one backend environment.
 */
#region

using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;

#endregion

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment
{
    public interface IPhantomVpnDownloadInfoProvider
    {
        DownloadInfo GetDownloadInfo(BackendEnvironment environment);
    }
}
