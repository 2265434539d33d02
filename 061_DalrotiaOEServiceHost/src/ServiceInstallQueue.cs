/*
 * Runs service installations one at a time from a FIFO queue whose head is the task being
 * deployed, and reports their states as SVC.DEPLOY_STATUS requests through the message broker.
 * EnqueueServiceInstall adds a task, subscribes to its installer's state events and starts the
 * head if it is still Pending. Each state event is re-raised to subscribers and may be reported;
 * when it belongs to the head task and marks it finished, the task is dequeued, its FinishedAction
 * runs and the next head is started. Enqueueing and event-driven queue changes lock on the queue
 * itself. While any task remains, pending-update messages are answered with UPDATER.DENY_UPDATE.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost
{
    [Export(typeof(IServiceInstallQueue))]
    public class ServiceInstallQueue : IServiceInstallQueue, IMessageHandler
    {
        /// <summary>
        /// The head is the current task: it is only peeked while installing and is dequeued once
        /// its installer reports a finishing status for it.
        /// </summary>
        private readonly Queue<ServiceInstallTask> taskQueue = new Queue<ServiceInstallTask>();
        private readonly IMessageBroker messageBroker;
        private readonly ISessionManager sessionManager;	
        private readonly Dalrotia.OE.WinCore.Lazy<ILogger> logger = new Dalrotia.OE.WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);
        /// <summary>
        /// Time of the last Downloading report sent; MinValue lets the first Downloading event
        /// through at once.
        /// </summary>
        private DateTime lastDownloadProgressSent = DateTime.MinValue;
        /// <summary>
        /// Minimum gap between Downloading reports; each started task replaces it with its own
        /// interval, or with the default when that interval is zero.
        /// </summary>
        private TimeSpan progressMessageSendInterval = TimeSpan.FromMilliseconds(5000);
        private static readonly TimeSpan DefaultProgressMessageSendInterval = TimeSpan.FromSeconds(5);

        public event EventHandler<ServiceDeploymentStateChangeEventArgs> ServiceDeploymentStateChanged;

        [ImportingConstructor]
        public ServiceInstallQueue(IMessageBroker messageBroker, ISessionManager sessionManager)
        {
            this.messageBroker = messageBroker;
            this.sessionManager = sessionManager;
            // Registering for UPDATER.PENDING_UPDATE is what lets the queue veto updates while
            // installations remain.
            this.messageBroker.RegisterMessageHandler(this, "UPDATER.PENDING_UPDATE", null);
        }

        public void EnqueueServiceInstall(ServiceInstallTask serviceInstallTask)
        {
            lock (taskQueue)
            {
                var serviceModel = serviceInstallTask.ServiceModel;
                var serviceInstaller = serviceInstallTask.ServiceInstaller;

                // A second task for a service identifier already queued is dropped silently,
                // without subscribing to its installer or touching its model.
                if (IsServiceInQueue(serviceModel.ServiceIdentifier))
                {
                    return;
                }

                // Subscribed before the task can start, so every event it raises reaches the
                // handler that advances the queue.
                serviceInstaller.ServiceDeploymentStateChanged += ServiceInstallerServiceDeploymentStateChanged;

                // Only services whose install checks mark them as applications are shown as
                // ReadyForInstall, with progress reset to 0, while they wait.
                if (KnownServices.IsApplication(serviceModel.InstallChecks))
                {
                    serviceModel.UpdateCurrentStatus(ServiceModel.Status.ReadyForInstall, notify: true);
                    serviceModel.Progress = 0;
                }

                taskQueue.Enqueue(serviceInstallTask);
                logger.Value.Debug("Queued installation of " + serviceInstallTask.ServiceModel.ServiceIdentifier);
                // Starts the new task only if it is now the head and still Pending; otherwise it
                // waits for the running head to finish.
                CheckQueue();
            }
        }

        /// <summary>
        /// True while any task remains, including the one currently being installed.
        /// </summary>
        public bool HasTask()
        {
            return taskQueue.Any();
        }

        public void HandleMessage(string command, string message, Session session, MessageAcl messageAcl)
        {
            if (command == "UPDATER.PENDING_UPDATE")
            {
                HandlePendingUpdateMessage();
            }
        }

        private void ServiceInstallerServiceDeploymentStateChanged(object sender, ServiceDeploymentStateChangeEventArgs eventArgs)
        {
            // Every event is forwarded to subscribers first, whichever task it belongs to and
            // whether or not it is reported.
            ServiceDeploymentStateChanged.SafeInvoke(sender, eventArgs);

            if (ShouldSendDeploymentStatusToBackend(eventArgs))
            {
                SendDeploymentStatusToBackend(eventArgs);
            }

            lock (taskQueue)
            {
                if (!HasTask())
                {
                    return;
                }
                // Events for a service other than the head do not advance the queue.
                if (taskQueue.First().ServiceModel.ServiceIdentifier != eventArgs.ServiceIdentifier)
                {
                    return;
                }

                if (IsCurrentInstallationTaskFinished(eventArgs))
                {
                    // Dequeue, FinishedAction and the next start all run under the lock; C# locks
                    // are reentrant, so a FinishedAction that enqueues on the same thread does not
                    // block.
                    FinishCurrentTask(eventArgs);
                    CheckQueue();
                }
            }
        }

        private bool ShouldSendDeploymentStatusToBackend(ServiceDeploymentStateChangeEventArgs eventArgs)
        {
            // With the 5 s interval, Downloading events at 0 s, 2 s and 6 s: the first passes
            // because lastDownloadProgressSent starts at MinValue, 2 s is dropped and 6 s is sent.
            // Other statuses are not throttled here.
            if (ServiceModel.Status.Downloading == eventArgs.Status && DateTime.Now - lastDownloadProgressSent < progressMessageSendInterval)
            {
                return false;
            }
            // A ServiceAlreadyInstalled result is not reported, whatever its status.
            if (DeploymentResult.ServiceAlreadyInstalled == eventArgs.DeploymentResult)
            {
                return false;
            }
            return true;
        }

        private void SendDeploymentStatusToBackend(ServiceDeploymentStateChangeEventArgs eventArgs)
        {
            var posting = Message.CreateRequest("SVC.DEPLOY_STATUS", CreateDeployStatusMessage(eventArgs));
            try
            {
                // A synchronous exception from dispatch is only logged, so a failed report does
                // not stop the queue from advancing.
                messageBroker.DispatchRequestAsync(posting, sessionManager.GetActiveSession(), this);
            }
            catch (Exception ex)
            {
                logger.Value.Debug("Could not send {0} due to exception {1}", "SVC.DEPLOY_STATUS", ex);
            }

            // The throttle clock is set even when dispatch threw, so a failed report still holds
            // off the next Downloading report for a full interval.
            if (ServiceModel.Status.Downloading == eventArgs.Status)
            {
                lastDownloadProgressSent = DateTime.Now;
            }
        }

        private ServiceDeployStatusMessage CreateDeployStatusMessage(ServiceDeploymentStateChangeEventArgs statusInfo)
        {
            // A null device id is sent as an empty string.
            var deviceId = DeviceInformation.Instance.DeviceId ?? string.Empty;
            var deploymentStatus = ToDeploymentStatus(statusInfo.Status);
            return new ServiceDeployStatusMessage(deviceId, statusInfo.ServiceIdentifier, deploymentStatus, statusInfo.Progress, statusInfo.ErrorCode, "dalrotia", statusInfo.ProductAcronym);
        }

        /// <summary>
        /// Several statuses share one string, such as FetchFailed and InsufficientRights both
        /// becoming downloadFailed; any status not listed becomes unknown.
        /// </summary>
        private string ToDeploymentStatus(ServiceModel.Status status)
        {
            switch (status)
            {
                case ServiceModel.Status.InstallationFailed:
                    return "installationFailed";
                case ServiceModel.Status.SuccessRebootRequired:
                    return "restartRequired";
                case ServiceModel.Status.FetchFailed:
                case ServiceModel.Status.InsufficientRights:
                    return "downloadFailed";
                case ServiceModel.Status.Installed:
                case ServiceModel.Status.AlreadyUpToDate:
                    return "installed";
                case ServiceModel.Status.Downloading:
                    return "downloading";
                case ServiceModel.Status.Installing:
                    return "installing";
                case ServiceModel.Status.SideLoaded:
                    return "sideLoaded";
                case ServiceModel.Status.ReadyForInstall:
                case ServiceModel.Status.Pending:
                    return "pending";
            }
            return "unknown";
        }
        
        /// <summary>
        /// Pending counts as finished here, while Downloading, Installing, ReadyForInstall and
        /// AlreadyUpToDate keep the task at the head.
        /// </summary>
        private bool IsCurrentInstallationTaskFinished(ServiceDeploymentStateChangeEventArgs statusInfo)
        {
            switch (statusInfo.Status)
            {
                case ServiceModel.Status.Installed:
                case ServiceModel.Status.FetchFailed:
                case ServiceModel.Status.Pending:
                case ServiceModel.Status.InstallationFailed:
                case ServiceModel.Status.InsufficientRights:
                case ServiceModel.Status.SuccessRebootRequired:
                case ServiceModel.Status.SideLoaded:
                    return true;
            }
            return false;
        }

        private void CheckQueue()
        {
            if (HasPendingTask())
            {
                StartPendingTask();
            }
        }

        private void FinishCurrentTask(ServiceDeploymentStateChangeEventArgs eventArgs)
        {
            if (HasTask())
            {
                var task = DequeueCurrentTask();

                if (task.FinishedAction != null)
                {
                    task.FinishedAction(eventArgs);
                }
            }
        }

        private bool IsServiceInQueue(string serviceIdentifier)
        {
            // Ordinal, case-sensitive comparison of service identifiers.
            return taskQueue.Any(task => task.ServiceModel.ServiceIdentifier.Equals(serviceIdentifier));
        }

        private bool HasPendingTask()
        {
            return HasCurrentTaskOfStatusType(InstallStatus.Pending);
        }

        private bool HasCurrentTaskOfStatusType(InstallStatus status)
        {
            // Only the head's status is checked; tasks behind it are started only after they reach
            // the head.
            if (HasTask() && taskQueue.ElementAt(0).Status == status)
            {
                return true;
            }
            return false;
        }

        private ServiceInstallTask DequeueCurrentTask()
        {
            return taskQueue.Dequeue();
        }

        private void StartPendingTask()
        {
            var task = taskQueue.ElementAt(0);
            // A task with a 2 s interval limits Downloading reports to one per 2 s until the next
            // task starts; TimeSpan.Zero falls back to 5 s.
            progressMessageSendInterval = task.DownloadProgressUpdateInterval != TimeSpan.Zero
                ? task.DownloadProgressUpdateInterval
                : DefaultProgressMessageSendInterval;
            // Marked Installing before Deploy, so a CheckQueue reached while Deploy runs does not
            // start the same head again.
            task.Status = InstallStatus.Installing;
            task.ServiceInstaller.Deploy(task);
        }

        private void HandlePendingUpdateMessage()
        {
            if (HasTask())
            {
                logger.Value.Debug("Blocking an update, because service installation queue is not empty.");
                var message = Message.CreateRequest("UPDATER.DENY_UPDATE", new DenyUpdatePayload { Reason = "Service installation queue is not empty" });
                var session = sessionManager.GetActiveSession();
                // The denial goes to the active session's user with the AdminApp ACL; with an
                // empty queue no reply is sent.
                messageBroker.DispatchMessageAsync(message.Id, this, message.Command, MessageSerializer.SerializeMessage(message), session, session.UserSid, MessageAcl.AdminApp);
            }
        }
    }
}
