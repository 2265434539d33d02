/*
 * Reports this machine's computer and service information to the backend as a
 * "DEV.ANONYMOUS.SYNC_STATUS" request, but only while the OAuth validator reports a valid
 * anonymous token. After a device status change, it sends only when newly built info serializes
 * differently from the cached copy. The daily scheduled action sends whether or not anything
 * changed, unless a success was recorded less than a minute earlier. A manual reset event marks a
 * request in flight: it is reset before dispatch and set again when any reply reaches
 * HandleMessage, and a backend send error triggers a counted resend.
 */
namespace Dalrotia.OE.ServiceHost
{
    using System;
    using System.ComponentModel.Composition;
    using System.Threading;
    using Dalrotia.OE.Communicator.Interface;
    using Dalrotia.OE.WinCore;
    using Dalrotia.OE.WinCore.Interface;
    using ServiceStack.Text;

    #region anonymous login

    [Export(typeof(IAnonymousUserDeviceStatusConnector))]
    [Export(typeof(IAnonymousUserDeviceStatusProvider))]
    public class AnonymousUserDeviceStatusConnector
        : IAnonymousUserDeviceStatusConnector, IDeviceStatusChangeBehavior, IAnonymousUserDeviceStatusProvider, IMessageHandler, IDisposable
    {
        /// <summary>
        /// None sends every time; OnlyIfStatusChanged first refreshes the cached info and skips the
        /// send when nothing changed or no user session is active.
        /// </summary>
        private enum SendSyncStatusCondition
        {
            // always
            None,
            // only if status changed
            OnlyIfStatusChanged
        }

        /// <summary>
        /// Number of resends allowed after a BACKEND.SEND_MESSAGE.ERROR reply, counted in
        /// anonymousSyncStatusSendRetryCount.
        /// </summary>
        private const int MaxSendRetryCount = 1;
        
        private readonly IComputerAndServiceInfoFactory computerAndServiceInfoFactory;

        private readonly IMessageBroker messageBroker;

        private readonly ISessionManager sessionManager;

        private readonly IAcpOauthValidator acpOauthValidator;

        /// <summary>
        /// Covers the wait, change check, message creation and event reset in SendSyncStatus, so
        /// two callers cannot both start a request at once.
        /// </summary>
        private readonly object anonymousSyncStatusSentLock = new object();

        /// <summary>
        /// Signaled means no request is awaiting a reply; it starts signaled so the first send does
        /// not wait.
        /// </summary>
        private readonly ManualResetEvent noSyncStatusInProgress = new ManualResetEvent(true);

        /// <summary>
        /// Last info that differed from its predecessor; null until it is first built with an
        /// active user session.
        /// </summary>
        private ComputerAndServicesInfo currentComputerAndServiceInfo;

        private int anonymousSyncStatusSendRetryCount;

        private bool disposed;

        /// <summary>
        /// Time of the last success reply; it is DateTime.MinValue until then, so the first daily
        /// send is not throttled.
        /// </summary>
        private DateTime lastSendTime;

        [ImportingConstructor]
        public AnonymousUserDeviceStatusConnector(
            IComputerAndServiceInfoFactory computerAndServiceInfoFactory,
            IMessageBroker messageBroker, 
            ISessionManager sessionManager,
            IAcpOauthValidator acpOauthValidator)
        {
            this.computerAndServiceInfoFactory = computerAndServiceInfoFactory;
            this.messageBroker = messageBroker;
            this.sessionManager = sessionManager;
            this.acpOauthValidator = acpOauthValidator;
        }

        public object CurrentComputerAndServiceInfo
        {
            get
            {
                // Built on first read; it stays null when no user session is active, which makes
                // CreateMessage return null.
                if (currentComputerAndServiceInfo == null)
                {
                    UpdateCurrentComputerAndServiceInfo();
                }

                return currentComputerAndServiceInfo;
            }
        }

        /// <summary>
        /// Returns false only when the send throws TimeoutException; non-anonymous users and
        /// unchanged status still return true.
        /// </summary>
        public bool HandleDeviceStatusChange(string messageId, DeviceStatus deviceStatus, Session session)
        {
            if (acpOauthValidator.HasValidToken() && acpOauthValidator.IsAnonymous())
            {
                try
                {
                    SendSyncStatus(SendSyncStatusCondition.OnlyIfStatusChanged);
                }
                catch (TimeoutException)
                {
                    return false;
                }
            }

            return true;
        }

        [ScheduledDailyAction]
        public bool SendAnonymousSyncStatus()
        {
            if (!acpOauthValidator.HasValidToken() || !acpOauthValidator.IsAnonymous())
            {
                return false;
            }

            // After a success at 10:00:00, a call at 10:00:30 returns false and one at 10:01:00
            // proceeds.
            if (DateTime.UtcNow < this.lastSendTime.AddMinutes(1))
            {
                return false;
            }

            try
            {
                return SendSyncStatus(SendSyncStatusCondition.None);
            }
            catch (TimeoutException)
            {
                return false;
            }
        }


        private bool SendSyncStatus(SendSyncStatusCondition condition)
        {
            Message<ComputerAndServicesInfo> message;
            lock (this.anonymousSyncStatusSentLock)
            {
                // Waits at most 20 seconds for the previous request's reply, then continues
                // whether or not one came.
                WaitForPendingSyncStatus();

                // The refresh also replaces the cache, so later checks compare against this
                // version; returning true treats nothing to send as success.
                if (condition == SendSyncStatusCondition.OnlyIfStatusChanged && !UpdateCurrentComputerAndServiceInfo())
                {
                    return true;
                }

                message = CreateMessage();
                if (message == null)
                {
                    return false;
                }

                // Marks the request in flight before the lock is released; HandleMessage sets the
                // event again on a reply.
                InitiateSyncStatus();
            }

            // This object is passed as the handler, so the backend's replies arrive in
            // HandleMessage.
            this.messageBroker.DispatchMessage(
                message.Id, this, message.Command, MessageSerializer.SerializeMessage(message), this.sessionManager.GetActiveSession(), null, MessageAcl.ServiceToClientToCloud);
            return true;
        }

        private void InitiateSyncStatus()
        {
            this.noSyncStatusInProgress.Reset();
        }

        private bool WaitForPendingSyncStatus()
        {
            return noSyncStatusInProgress.WaitOne(TimeSpan.FromSeconds(20));
        }

        private void FinalizeSyncStatus()
        {
            this.noSyncStatusInProgress.Set();
        }

        private Message<ComputerAndServicesInfo> CreateMessage()
        {
            var computerAndServiceInfo = CurrentComputerAndServiceInfo as ComputerAndServicesInfo;
            if (computerAndServiceInfo == null || !SessionUtils.HasActiveUserSession())
            {
                return null;
            }
            
            return Message.CreateRequest("DEV.ANONYMOUS.SYNC_STATUS", computerAndServiceInfo);
        }

        private bool HasStatusChanged(ComputerAndServicesInfo previous, ComputerAndServicesInfo current)
        {
            // Unequal nullness counts as a change, and so do two nulls; otherwise the objects are
            // compared by their JSON text, so any serialized field difference is a change.
            if ((previous == null) != (current == null))
            {
                return true;
            }

            if (previous == null)
            {
                return true;
            }

            var previousString = JsonSerializer.SerializeToString(previous);
            var currentString = JsonSerializer.SerializeToString(current);

            return previousString != currentString;
        }

        private bool UpdateCurrentComputerAndServiceInfo()
        {
            // Returns true only when the cache was replaced; without an active user session
            // nothing is built and the cache keeps its old value.
            if (!SessionUtils.HasActiveUserSession())
            {
                return false;
            }

            var newComputerAndServiceInfo = this.computerAndServiceInfoFactory.CreateComputerAndServicesInfo();

            if (!HasStatusChanged(this.currentComputerAndServiceInfo, newComputerAndServiceInfo))
            {
                return false;
            }
            
            currentComputerAndServiceInfo = newComputerAndServiceInfo;
            return true;
        }

        public void HandleMessage(string command, string message, Session session, MessageAcl messageAcl)
        {
            if (command.Equals("DEV.ANONYMOUS.SYNC_STATUS.SUCCESS"))
            {
                OnSyncStatusSentSuccessfully();
            }

            // Any reply, not only success, ends the in-flight state. This must happen before the
            // retry below, or the resend would wait the full 20 seconds on the still-reset event.
            FinalizeSyncStatus();
                
            if (command.Equals("BACKEND.SEND_MESSAGE.ERROR"))
            {
                OnSyncStatusSendFailed();
            }
        }

        private void OnSyncStatusSentSuccessfully()
        {
            AnonymousUserStateHelper.RememberThatAnonymousSyncStatusWasSent();
            lastSendTime = DateTime.UtcNow;
        }

        private void OnSyncStatusSendFailed()
        {
            // With MaxSendRetryCount 1, the first error reply raises the count from 0 to 1 and
            // resends unconditionally; later errors resend nothing, since this is the only place
            // the count changes.
            if (anonymousSyncStatusSendRetryCount < MaxSendRetryCount)
            {
                anonymousSyncStatusSendRetryCount++;
                SendSyncStatus(SendSyncStatusCondition.None);
            }
        }

        public void Dispose() 
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls do nothing; only the event is released.
            if (!this.disposed)
            {
                if (disposing)
                {
                    this.noSyncStatusInProgress.Close();
                }

                this.disposed = true;
            }
        }
    }
    #endregion
}
