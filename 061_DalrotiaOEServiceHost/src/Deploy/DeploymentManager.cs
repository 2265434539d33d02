/*
 * Routes deploy requests to one of two install proxies and relays their download and install
 * events to every imported IServiceDeployNotifier and to this class's own DeploymentCompleted and
 * DeploymentSkipped events. A request goes to the extension proxy when the message carries Data
 * items, otherwise to the service proxy. Deploy holds a lock so that its duplicate and
 * already-installed checks and the start of the deployment run as one step. Each notifier call is
 * wrapped in DoAction, so a notifier that throws is logged and the remaining notifiers and the
 * event still run. The class also answers UPDATER.PENDING_UPDATE broker messages with
 * UPDATER.DENY_UPDATE while either proxy is busy.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Dalrotia.FileDownloader;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;
using Dalrotia.OE.WinCore.Utility;

#endregion

namespace Dalrotia.OE.ServiceHost.Deploy
{
    [Export(typeof (IDeploymentManager))]
    public class DeploymentManager : IDeploymentManager, IMessageHandler
    {
        private readonly IExtensionInstallProxy extensionInstallProxy;
        private readonly IDesktopApplications desktopApplications;
        private readonly ISessionManager sessionManager;
        private readonly IMessageBroker messageBroker;
        private readonly List<IServiceDeployNotifier> serviceDeployNotifier;
        private readonly IServiceInstallProxy serviceInstallProxy;

        /// <summary>
        /// Only Deploy takes this lock; Cancel and the proxy event handlers run without it.
        /// </summary>
        private object deployStartLock = new object();

        [ImportingConstructor]
        public DeploymentManager(IServiceInstallProxy serviceInstallProxy,
                                 IExtensionInstallProxy extensionInstallProxy,
                                 IDesktopApplications desktopApplications,
                                 ISessionManager sessionManager,
                                 IMessageBroker messageBroker,
                                 [ImportMany] IEnumerable<IServiceDeployNotifier> serviceDeployNotifier)
        {
            this.serviceInstallProxy = serviceInstallProxy;
            this.extensionInstallProxy = extensionInstallProxy;
            this.desktopApplications = desktopApplications;
            this.sessionManager = sessionManager;
            this.messageBroker = messageBroker;
            // The imported notifiers are copied into a list once here, so every later ForEach
            // walks the same fixed set.
            this.serviceDeployNotifier = serviceDeployNotifier.ToList();

            // Both proxies feed the same handlers, which read everything from the event args and
            // ignore the sender, so service and extension deployments are reported the same way.
            AttachEvents(this.serviceInstallProxy);
            AttachEvents(this.extensionInstallProxy);

            this.messageBroker.RegisterMessageHandler(this, "UPDATER.PENDING_UPDATE", null);
            // The DENY_UPDATE descriptor is registered here, before HandlePendingUpdateMessage
            // serializes a reply of that kind.
            MessageSerializer.RegisterMessage(UpdaterMessages.DenyUpdateMessageDescriptor);
        }

        #region IDeploymentManager Members

        public event EventHandler<DeploymentCompletedEventArgs> DeploymentCompleted;
        public event EventHandler<DeploymentSkippedEventArgs> DeploymentSkipped;

        /// <summary>
        /// Deploy Service and send progress messages to acp.
        /// </summary>
        public void Deploy(ServiceDeployMessage deployMessage)
        {
            lock (deployStartLock)
            {
                // A repeat request for a deployment already in progress returns silently, with no
                // notifier call and no event.
                if (IsServiceAlreadyDeploying(deployMessage))
                {
                    return;
                }

                // A deployment is skipped only when all three conditions hold. For example, with
                // ForceDeployment false, identifier "x" and "x" installed for the active user,
                // notifiers get ServiceAlreadyInstalled and DeploymentSkipped is raised. Without a
                // valid active session the installed check returns false, so the deploy goes
                // ahead.
                if (!deployMessage.ForceDeployment // Overwrite existing product ? (ie case: service update)
                    && deployMessage.ServiceIdentifier != "spotlight" // always deploy spotlight its a special message as only start is send
                    && IsServiceAlreadyInstalled(deployMessage.ServiceIdentifier))
                {
                    serviceDeployNotifier.ForEach(n => DoAction(() => n.NotifyDeploySkipped(deployMessage, DeploymentResult.ServiceAlreadyInstalled)));
                    DeploymentSkipped.SafeInvoke(this, new DeploymentSkippedEventArgs(deployMessage.ServiceIdentifier));
                    return;
                }

                // Notifiers hear about the start before the proxy is called. If StartDeployment
                // throws, the error is only logged and no completion is reported.
                serviceDeployNotifier.ForEach(n => DoAction(() => n.NotifyDeployStarted(deployMessage)));
                try
                {
                    StartDeployment(deployMessage);
                }
                catch (Exception ex)
                {
                    LoggerFacade.GetCurrentClassLogger().Error(ex, "Not possible to start deployment");
                }
            }
        }

        /// <summary>
        /// Uses the same Data test as StartDeployment, so the check asks the proxy that would run
        /// the deployment.
        /// </summary>
        public bool IsServiceAlreadyDeploying(ServiceDeployMessage deployMessage)
        {
            if (IsDeployMessageExtension(deployMessage))
            {
                return extensionInstallProxy.IsServiceAlreadyDeploying(deployMessage);
            }
            return serviceInstallProxy.IsServiceAlreadyDeploying(deployMessage);
        }

        public void Cancel(string serviceIdentifier)
        {
            // Both proxies are told to cancel, because the identifier alone does not show which
            // one holds the deployment. The Canceled event is raised whether or not anything was
            // running.
            serviceInstallProxy.Cancel(serviceIdentifier);
            extensionInstallProxy.Cancel(serviceIdentifier);
            serviceDeployNotifier.ForEach(n => DoAction(() => n.NotifyDeployCanceled(serviceIdentifier)));
            DeploymentCompleted.SafeInvoke(this, new DeploymentCompletedEventArgs(DeploymentCompletedStates.Canceled, serviceIdentifier));
        }

        #endregion

        #region IMessageHandler

        public void HandleMessage(string command, string message, Session session, MessageAcl messageAcl)
        {
            // Only the pending-update command is acted on; the session and ACL arguments are not
            // used.
            if (command == "UPDATER.PENDING_UPDATE")
            {
                HandlePendingUpdateMessage();
            }
        }

        #endregion

        private bool IsServiceAlreadyInstalled(string serviceId)
        {
            // The installed check is made for the user of the active session, by that user's SID.
            var activeSession = sessionManager.GetActiveSession();
            if (!activeSession.IsValid)
            {
                return false;
            }

            return desktopApplications.IsApplicationInstalled(serviceId, activeSession.UserSid);
        }

        private void AttachEvents(IInstallProxy installProxy)
        {
            installProxy.DownloadStarted += OnDownloadStarted;
            installProxy.DownloadProgressChanged += OnDownloadProgressChanged;
            installProxy.DownloadCompleted += OnDownloadCompleted;

            installProxy.InstallationStarted += OnInstallationStarted;
            installProxy.InstallProgressChanged += OnInstallProgressChanged;
            installProxy.InstallationCompleted += OnInstallationCompleted;
        }

        private void StartDeployment(ServiceDeployMessage deployMessage)
        {
            if (IsDeployMessageExtension(deployMessage))
            {
                extensionInstallProxy.Deploy(deployMessage);
            }
            else
            {
                serviceInstallProxy.Deploy(deployMessage);
            }
        }

        private bool IsDeployMessageExtension(ServiceDeployMessage deployMessage)
        {
            // A null or empty Data collection means a plain service deployment; one or more items
            // make it an extension deployment.
            return deployMessage.Data != null && deployMessage.Data.Any();
        }

        private void OnDownloadStarted(object sender, InstallProxyDownloadStartedEventArgs e)
        {
            // The update interval comes from the message, so ProgressSendIntervalInSeconds = 5
            // becomes a TimeSpan of 00:00:05.
            serviceDeployNotifier.ForEach(
                n => DoAction(() => n.NotifyDownloadStarted(e.ServiceDeployMessage, TimeSpan.FromSeconds(e.ServiceDeployMessage.ProgressSendIntervalInSeconds))));
        }

        private void OnDownloadProgressChanged(object sender, InstallProxyDownloadProgressChangedEventArgs e)
        {
            serviceDeployNotifier.ForEach(
                n => DoAction(() => n.NotifyDownloadProgressChanged(e.ServiceDeployMessage, CreateDownloadInfo(e.MultiDownloadFileProgressChangedArgs))));
        }

        private void OnDownloadCompleted(object sender, InstallProxyDownloadCompletedEventArgs e)
        {
            // Download completion is always reported. Only a non-successful state also ends the
            // deployment here, as DownloadError with a code from WebExceptionHelper and a Failed
            // event. A successful download reports no deployment completion in this handler.
            serviceDeployNotifier.ForEach(n => DoAction(() => n.NotifyDownloadCompleted(e.ServiceDeployMessage, CreateDownloadInfo(e), e.State, e.Error)));
            if (e.State != CompletedState.Successful)
            {
                serviceDeployNotifier.ForEach(n => DoAction(() => n.NotifyDeployCompleted(e.ServiceDeployMessage, DeploymentResult.DownloadError, WebExceptionHelper.GetErrorCode(e.Error))));
                DeploymentCompleted.SafeInvoke(this, new DeploymentCompletedEventArgs(DeploymentCompletedStates.Failed, e.ServiceDeployMessage.ServiceIdentifier));
            }
        }

        private void OnInstallationStarted(object sender, InstallProxyInstallStartedEventArgs e)
        {
            serviceDeployNotifier.ForEach(n => DoAction(() => n.NotifyInstallStarted(e.ServiceDeployMessage)));
        }

        private void OnInstallProgressChanged(object sender, InstallProxyInstallProgressChangedEventArgs e)
        {
            serviceDeployNotifier.ForEach(
                n => DoAction(() => n.NotifyInstallProgressChanged(e.ServiceDeployMessage, e.CurrentInstallationProgressValue)));
        }

        private void OnInstallationCompleted(object sender, InstallProxyInstallCompletedEventArgs e)
        {
            // Notifiers get the install result first and the overall deploy result second, and the
            // event is raised last, with its state mapped from the install result.
            serviceDeployNotifier.ForEach(
                n => DoAction(() => n.NotifyInstallCompleted(e.ServiceDeployMessage, e.Result, e.ExitErrorCode, e.InstallPackage)));
            serviceDeployNotifier.ForEach(n => DoAction(() => n.NotifyDeployCompleted(e.ServiceDeployMessage, e.Result, e.ExitErrorCode)));
            DeploymentCompleted.SafeInvoke(this, new DeploymentCompletedEventArgs(GetDeploymentCompletedStates(e.Result), e.ServiceDeployMessage.ServiceIdentifier));
        }

        /// <summary>
        /// Exceptions are caught and logged rather than rethrown, so one failing notifier cannot
        /// interrupt the loop that called it.
        /// </summary>
        private void DoAction(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                LoggerFacade.GetCurrentClassLogger().Error(ex, "Not possible to execute service deploy notifier.");
            }
        }

        private DeploymentCompletedStates GetDeploymentCompletedStates(DeploymentResult result)
        {
            // Five results count as success. Of all other results, only InvalidDeplyMessage gets
            // its own state, and the rest become Failed. For example, RestartAndRetry maps to
            // Failed here, while ServiceModelNotifier shows it as Reboot.
            switch (result)
            {
                case DeploymentResult.Success:
                case DeploymentResult.ServiceAlreadyInstalled:
                case DeploymentResult.SideLoaded:
                case DeploymentResult.AlreadySideLoaded:
                case DeploymentResult.NeedsRestart:
                    return DeploymentCompletedStates.Successfull;
                default:
                    return result == DeploymentResult.InvalidDeplyMessage ? DeploymentCompletedStates.InvalidDeployMessage : DeploymentCompletedStates.Failed;
            }
        }

        private DownloadInfo CreateDownloadInfo(MultiDownloadFileProgressChangedArgs args)
        {
            return new DownloadInfo
            {
                TotalBytesToReceive = args.TotalBytesToReceive,
                DownloadSpeed = args.Speed,
                Progress = args.ProgressPercentage,
                BytesReceived = args.BytesReceived,
                SecondsRemaining = args.RemainingTime?.TotalSeconds ?? 0
            };
        }

        private DownloadInfo CreateDownloadInfo(InstallProxyDownloadCompletedEventArgs args)
        {
            // The completed-download form does not set SecondsRemaining, so it keeps the
            // DownloadInfo default.
            return new DownloadInfo
            {
                TotalBytesToReceive = args.TotalBytes,
                DownloadSpeed = args.TotalDownloadSpeedInKiloBytes,
                Progress = args.TotalProgress,
                BytesReceived = args.TotalBytesReceived
            };
        }

        private void HandlePendingUpdateMessage()
        {
            // When neither proxy is busy, no reply is sent at all.
            if (!serviceInstallProxy.IsBusy && !extensionInstallProxy.IsBusy)
            {
                return;
            }

            var msg = Message.CreateRequest("UPDATER.DENY_UPDATE",
                new DenyUpdatePayload
                {
                    Reason = "Service installation is in progress"
                });

            // The deny request goes to the active session's user with a system-only ACL.
            var session = sessionManager.GetActiveSession();
            messageBroker.DispatchMessageAsync(msg.Id, this, msg.Command, MessageSerializer.SerializeMessage(msg), session, session.UserSid, MessageAcl.ACL_SYSTEM_ONLY);
        }
    }
}
