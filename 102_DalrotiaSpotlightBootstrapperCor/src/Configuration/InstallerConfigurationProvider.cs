/*
 * Declares two parameterless contracts: one builds a DeploymentInfo, the other supplies a
 * DownloadInfo.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration
{
    public interface IDeploymentInfoCreator
    {
        DeploymentInfo CreateDeploymentInfo();
    }
    public interface IDotNetDownloadInfoProvider
    {
        /// <summary>
        /// With no parameters, implementers must source the download details themselves.
        /// </summary>
        DownloadInfo GetDownloadInfo();
    }
}
