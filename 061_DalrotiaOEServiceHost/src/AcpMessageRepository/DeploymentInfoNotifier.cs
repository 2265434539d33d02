using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;
using Dalrotia.OE.WinCore.Interface.Utility;
using Dalrotia.Acp;
using Dalrotia.Acp.Extensions;
using Dalrotia.Acp.Messages;
using Dalrotia.Acp.Messages.JsonApi;
using System.ComponentModel.Composition;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    /// <summary>
    /// Turns queue state changes into "POST /deployments" notifications for the active user,
    /// skipping repeats whose download progress has not changed.
    /// </summary>
    [Export(typeof(IDeploymentInfoNotifier))]
    public class DeploymentInfoNotifier : IDeploymentInfoNotifier
    {
        private readonly IAcpMessageBroker messageBroker;
        private readonly ISessionManager sessionManager;
        private SingleResourceDocument<DeploymentInfo> latestSentDocument;

        [ImportingConstructor]
        public DeploymentInfoNotifier(IServiceInstallQueue serviceInstallQueue, IAcpMessageBroker messageBroker, ISessionManager sessionManager)
        {
            this.messageBroker = messageBroker;
            this.sessionManager = sessionManager;
            serviceInstallQueue.ServiceDeploymentStateChanged += ServiceDeploymentStateChanged;
        }

        private void ServiceDeploymentStateChanged(object sender, ServiceDeploymentStateChangeEventArgs e)
        {
            // Suppresses repeated progress events, for example a second event with the same
            // Progress and BytesReceived as the last one sent.
            if (!DownloadInfoChanged(e))
            {
                return;
            }

            var notification = CreateNotification(e);
            messageBroker.DispatchNotification(notification);
        }

        private bool DownloadInfoChanged(ServiceDeploymentStateChangeEventArgs e)
        {
            // Always sends when nothing was sent yet or either side has no download info, so state
            // changes without progress are never dropped.
            return latestSentDocument == null || e.DownloadInfo == null || latestSentDocument.Data.Attributes.DownloadInfo == null ||
                latestSentDocument.Data.Attributes.DownloadInfo.Progress != e.DownloadInfo.Progress ||
                latestSentDocument.Data.Attributes.DownloadInfo.BytesReceived != e.DownloadInfo.BytesReceived;
        }

        private Notification CreateNotification(ServiceDeploymentStateChangeEventArgs e)
        {
            var deploymentInfo = new DeploymentInfo
            {
                ServiceIdentifier = e.ServiceIdentifier,
                State = ServiceStateProvider.GetState(e.Status)
            };
            // Kept as the last sent document so the next event can be compared against it.
            latestSentDocument = new SingleResourceDocument<DeploymentInfo>
            {
                Data = new Resource<DeploymentInfo>
                {
                    Type = deploymentInfo.GetAcpTypeName(),
                    Attributes = deploymentInfo,
                }
            };
            SetDownloadInfo(e, latestSentDocument);
            // The user filter comes from the active session at send time, not from the user who
            // started the deployment.
            return Notification.Create("POST", $"/deployments?filter[usersid]={sessionManager.GetActiveSession().UserSid}", "launcher", latestSentDocument);
        }

        private void SetDownloadInfo(ServiceDeploymentStateChangeEventArgs e, SingleResourceDocument<DeploymentInfo> deploymentInfo)
        {
            // Download info is attached only while downloading; in any other state the document
            // carries none.
            if (e.Status != ServiceModel.Status.Downloading || e.DownloadInfo == null)
            {
                return;
            }
            deploymentInfo.Data.Attributes.DownloadInfo = e.DownloadInfo;
        }
    }
}
