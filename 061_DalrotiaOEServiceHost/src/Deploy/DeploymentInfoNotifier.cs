/*
 * Turns deployment pipeline callbacks into ACP notifications for the launcher. A callback that
 * publishes maps its status to a state string through ServiceStateProvider and wraps a
 * DeploymentInfo in a JSON:API single-resource document. It then dispatches the document as a POST
 * to /deployments, filtered by the active user's SID. Only cancellation, download progress,
 * install start and install completion publish anything. latestDownloadInfo is shared by
 * CreateNotification and DownloadInfoChanged to drop repeated progress updates.
 */
namespace Dalrotia.OE.ServiceHost.Deploy
{
    using System;
    using System.ComponentModel.Composition;

    using Dalrotia.Acp;
    using Dalrotia.Acp.Extensions;
    using Dalrotia.Acp.Messages;
    using Dalrotia.Acp.Messages.JsonApi;
    using Dalrotia.OE.WinCore;
    using Dalrotia.OE.WinCore.Interface;
    using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;
    using Dalrotia.OE.WinCore.Interface.Utility;

    [Export(typeof(IServiceDeployNotifier))]
    public class DeploymentInfoNotifier : IServiceDeployNotifier
    {
        private readonly IAcpMessageBroker messageBroker;
        private readonly ISessionManager sessionManager;
        /// <summary>
        /// The DownloadInfo of the last notification sent. Notifications that are not progress
        /// updates set it to null, so the next progress update is always sent.
        /// </summary>
        private DownloadInfo latestDownloadInfo;

        [ImportingConstructor]
        public DeploymentInfoNotifier(IAcpMessageBroker messageBroker, ISessionManager sessionManager)
        {
            this.messageBroker = messageBroker;
            this.sessionManager = sessionManager;
        }

        public void NotifyDeployStarted(ServiceDeployMessage deployMessage)
        {
            // ignore this event, so that briefly flashing states do no bother WebLauncher
        }

        public void NotifyDeploySkipped(ServiceDeployMessage deployMessage, DeploymentResult reason)
        {
            // ignore this event, so that briefly flashing states do no bother WebLauncher
        }

        /// <summary>
        /// Cancellation carries only the identifier, so no download info is attached.
        /// </summary>
        public void NotifyDeployCanceled(string serviceIdentifier)
        {
            var notification = this.CreateNotification(
                serviceIdentifier,
                ServiceStateProvider.GetState(ServiceModel.Status.Cancelled),
                null);

            this.messageBroker.DispatchNotification(notification);
        }

        public void NotifyDownloadStarted(ServiceDeployMessage deployMessage, TimeSpan downloadProgressUpdateInterval)
        {
        }

        public void NotifyDownloadProgressChanged(ServiceDeployMessage deployMessage, DownloadInfo downloadInfo)
        {
            // Progress updates that match the previous one are dropped.
            if (!this.DownloadInfoChanged(downloadInfo))
            {
                return;
            }

            var notification = this.CreateNotification(
                deployMessage.ServiceIdentifier,
                ServiceStateProvider.GetState(ServiceModel.Status.Downloading),
                downloadInfo);

            this.messageBroker.DispatchNotification(notification);
        }

        public void NotifyDownloadCompleted(
            ServiceDeployMessage deployMessage,
            DownloadInfo downloadInfo,
            FileDownloader.CompletedState completedState,
            Exception error)
        {
            // ignore this event, right after a completed download, the code is about to start the installer.
            // if we publish some state here, the in between state will flicker on the frontend for a few ms
        }

        public void NotifyInstallStarted(ServiceDeployMessage deployMessage)
        {
            var notification = this.CreateNotification(
                deployMessage.ServiceIdentifier,
                ServiceStateProvider.GetState(ServiceModel.Status.Installing),
                null);

            this.messageBroker.DispatchNotification(notification);
        }

        public void NotifyInstallProgressChanged(ServiceDeployMessage deployMessage, int progress)
        {
        }

        public void NotifyInstallCompleted(
            ServiceDeployMessage deployMessage,
            DeploymentResult deploymentResult,
            int exitErrorCode,
            InstallPackage installPackage)
        {
            // For example, RestartAndRetry maps to RestartNeeded and AlreadySideLoaded maps to
            // SideLoaded. Any result not listed, including failures, maps to Error.
            ServiceModel.Status status;

            switch (deploymentResult)
            {
                case DeploymentResult.Success:
                case DeploymentResult.ServiceAlreadyInstalled:
                    status = ServiceModel.Status.Success;
                    break;
                case DeploymentResult.NeedsRestart:
                case DeploymentResult.RestartAndRetry:
                    status = ServiceModel.Status.RestartNeeded;
                    break;
                case DeploymentResult.SideLoaded:
                case DeploymentResult.AlreadySideLoaded:
                    status = ServiceModel.Status.SideLoaded;
                    break;
                default:
                    status = ServiceModel.Status.Error;
                    break;
            }

            var notification = this.CreateNotification(
                deployMessage.ServiceIdentifier,
                ServiceStateProvider.GetState(status),
                null);

            this.messageBroker.DispatchNotification(notification);
        }

        public void NotifyDeployCompleted(ServiceDeployMessage deployMessage, DeploymentResult result, int exitcode)
        {
        }

        /// <summary>
        /// Returns true when either side is null. Previous Progress 40 with BytesReceived 4000 and
        /// the same new values gives false; a new BytesReceived of 4096 gives true.
        /// </summary>
        private bool DownloadInfoChanged(DownloadInfo downloadInfo)
        {
            return this.latestDownloadInfo == null
                   || downloadInfo == null
                   || this.latestDownloadInfo.Progress != downloadInfo.Progress
                   || this.latestDownloadInfo.BytesReceived != downloadInfo.BytesReceived;
        }

        private Notification CreateNotification(string serviceIdentifier, string state, DownloadInfo downloadInfo)
        {
            // Stored before building, so every dispatched notification updates the value used for
            // the next comparison.
            this.latestDownloadInfo = downloadInfo;

            var deploymentInfo = new DeploymentInfo()
                                     {
                                         ServiceIdentifier = serviceIdentifier,
                                         State = state,
                                         DownloadInfo = downloadInfo
                                     };

            // The resource type name comes from GetAcpTypeName on the DeploymentInfo.
            var doc = new SingleResourceDocument<DeploymentInfo>()
                          {
                              Data = new Resource<DeploymentInfo>
                                         {
                                             Type = deploymentInfo.GetAcpTypeName(),
                                             Attributes = deploymentInfo
                                         }
                          };

            // The path takes the SID of the session that is active when this notification is
            // built.
            return Notification.Create(
                "POST",
                $"/deployments?filter[usersid]={this.sessionManager.GetActiveSession().UserSid}",
                "launcher",
                doc);
        }
    }
}
