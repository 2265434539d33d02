/*
 * Gates the start of an update on the user side. A cycle sends a pending-update request to the
 * active session, then waits ten seconds for a deny message. With no deny it raises
 * UpdateCanBeStarted. With a deny it reports the reason, starts a five-minute postpone timer and
 * runs the whole cycle again when that timer elapses. The message handler and both timer callbacks
 * share the updateBlocked flag, which is reset at the start of every cycle.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost
{
    [Export(typeof (IUpdateStartNotifier))]
    public class UpdateStartNotifier : IMessageHandler, IUpdateStartNotifier
    {
        private readonly WinCore.Lazy<ILogger> logger = new WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        private readonly TimeSpan defaultUpdateDenyWaitTime = TimeSpan.FromSeconds(10);
        private readonly TimeSpan defaultUpdatePostponeTime = TimeSpan.FromMinutes(5);

        private readonly IMessageBroker messageBroker;
        private readonly ISessionManager sessionManager;
        private readonly IOneShotTimer updatePostponedTimer;
        private readonly IOneShotTimer updateDenyWaitTimer;

        /// <summary>
        /// Set by any deny message received since the current cycle began, and read when the
        /// ten-second wait ends.
        /// </summary>
        private bool updateBlocked;
        /// <summary>
        /// Reason from the latest deny message that carried parameters. It is never cleared, so an
        /// earlier reason is reused if a later deny has none.
        /// </summary>
        private string postponeReasonFromDenyUpdateMessage;
        /// <summary>
        /// Last reason sent to analytics, so a reason repeated in consecutive postpones is reported
        /// only once.
        /// </summary>
        private string latestUpdatePostponeReason;

        [ImportingConstructor]
        public UpdateStartNotifier(IMessageBroker messageBroker,
            ISessionManager sessionManager,
            IOneShotTimer updatePostponedTimer,
            IOneShotTimer updateDenyWaitTimer)
        {
            this.messageBroker = messageBroker;
            this.sessionManager = sessionManager;

            this.updatePostponedTimer = updatePostponedTimer;
            this.updatePostponedTimer.Elapsed += UpdatePostponedTimerElapsed;

            this.updateDenyWaitTimer = updateDenyWaitTimer;
            this.updateDenyWaitTimer.Elapsed += UpdateDenyWaitTimerElapsed;

            InitMessageHandlers();
        }

        public void NotifyForUpdateCanBeStarted()
        {
            // Cleared before the request is sent, so a deny from the previous cycle cannot block
            // this one, and a deny that answers this request is not wiped out.
            updateBlocked = false;
            SendPendingUpdate();
            updateDenyWaitTimer.Start(defaultUpdateDenyWaitTime);
        }

        public event EventHandler<EventArgs> UpdateCanBeStarted;

        public void HandleMessage(string command, string message, Session session, MessageAcl messageAcl)
        {

            if (command == "UPDATER.DENY_UPDATE")
            {
                var denyUpdateMessage =
                    MessageSerializer.DeSerializeMessage(command, message) as
                        Message<DenyUpdatePayload>;
                // A deny that does not deserialize to the expected payload still blocks the
                // update, but it leaves the stored reason unchanged.
                if (denyUpdateMessage != null && denyUpdateMessage.Parameters != null)
                    postponeReasonFromDenyUpdateMessage = denyUpdateMessage.Parameters.Reason;

                updateBlocked = true;
            }
        }

        private void InitMessageHandlers()
        {
            messageBroker.RegisterMessageHandler(this, "UPDATER.DENY_UPDATE");
            MessageSerializer.RegisterMessage(UpdaterMessages.DenyUpdateMessageDescriptor);
        }

        private void UpdateDenyWaitTimerElapsed(object sender, EventArgs eventArgs)
        {
            if (updateBlocked)
            {
                StartPostponeUpdateTimer(postponeReasonFromDenyUpdateMessage);
                return;
            }

            UpdateCanBeStarted.SafeInvoke(this);
        }

        private void UpdatePostponedTimerElapsed(object sender, EventArgs eventArgs)
        {
            NotifyForUpdateCanBeStarted();
        }

        private void StartPostponeUpdateTimer(string reason)
        {
            SendMixpanelPostponeEvent(reason);
            logger.Value.Debug("Update was postponed. Wait {0} minutes before asking again.", defaultUpdatePostponeTime.TotalMinutes);

            updatePostponedTimer.Start(defaultUpdatePostponeTime);
        }

        private void SendMixpanelPostponeEvent(string reason)
        {
            // A null reason, or one equal to the last reported reason, sends no event. Five
            // postpones for the same reason therefore produce a single event.
            if (reason == null || reason.Equals(latestUpdatePostponeReason))
            {
                return;
            }

            latestUpdatePostponeReason = reason;

            var eventData = new Dictionary<string, object>()
            {
                {"Reason", reason}
            };

            OeMixpanelEventTracker.Instance.TrackEventAsync("Launcher Update Postponed", eventData);
        }

        private void SendPendingUpdate()
        {
            logger.Value.Debug("Send pending update");

            var pendingUpdateMessage = Message.CreateRequest("UPDATER.PENDING_UPDATE");
            var session = sessionManager.GetActiveSession();

            messageBroker.DispatchRequestAsync(pendingUpdateMessage, session, this);
        }
    }
}
