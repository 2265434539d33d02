/*
 * Reports each stage of a service deployment: start, skip, cancel, download start, progress and
 * completion, install start, progress and completion, and overall completion. Every call except
 * cancellation carries the ServiceDeployMessage, while cancellation is keyed only by service
 * identifier.
 */
using System;
using Dalrotia.FileDownloader;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;

namespace Dalrotia.OE.ServiceHost.Deploy
{
    public interface IServiceDeployNotifier
    {
        void NotifyDeployStarted(ServiceDeployMessage deployMessage);
        void NotifyDeploySkipped(ServiceDeployMessage deployMessage, DeploymentResult reason);
        void NotifyDeployCanceled(string serviceIdentifier);
        void NotifyDownloadStarted(ServiceDeployMessage deployMessage, TimeSpan downloadProgressUpdateInterval);
        void NotifyDownloadProgressChanged(ServiceDeployMessage deployMessage, DownloadInfo downloadInfo);
        /// <summary>
        /// Download completion carries a CompletedState and an Exception, so failure details arrive
        /// together with the result.
        /// </summary>
        void NotifyDownloadCompleted(ServiceDeployMessage deployMessage, DownloadInfo downloadInfo, CompletedState completedState, Exception error);
        void NotifyInstallStarted(ServiceDeployMessage deployMessage);
        void NotifyInstallProgressChanged(ServiceDeployMessage deployMessage, int progress);
        /// <summary>
        /// Install completion adds the exit error code and the InstallPackage that was installed.
        /// </summary>
        void NotifyInstallCompleted(ServiceDeployMessage deployMessage, DeploymentResult deploymentResult, int exitErrorCode, InstallPackage installPackage);
        void NotifyDeployCompleted(ServiceDeployMessage deployMessage, DeploymentResult result, int exitcode);
    }
}
