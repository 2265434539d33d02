/*
 * Sends update-availability checks to a backend over an unauthenticated channel, throttled per
 * logged-on Windows user. StartRecurrentUpdateCheck arms a one-shot timer after the initial delay.
 * Each firing calls CheckForUpdate and re-arms the timer with the regular interval on success, or
 * with the initial delay otherwise. Dispose releases the timer and clears the field, which the
 * elapsed handler checks before re-arming.
 */
using System;
using System.Collections.Generic;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost
{
    public class UpdateAvailabilityChecker : IUpdateAvailabilityChecker, IDisposable, IMessageHandler
    {
        private readonly ICommunicator communicator;
        private readonly WinCore.Lazy<ILogger> logger = new WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);
        private readonly ICheckUpdateMessagePayloadFactory checkUpdateMessagePayloadFactory;
        private readonly TimeSpan checkUpdateInterval;
        private readonly TimeSpan checkUpdateDelay;
        private IOneShotTimer updateCheckTimer;
        /// <summary>
        /// Maps a user SID to the local time of its last send that did not throw;
        /// ShouldSendCheckForUpdate reads it to throttle.
        /// </summary>
        private Dictionary<string, DateTime> lastUpdateChecked = new Dictionary<string, DateTime>();
        private bool disposed;

        public UpdateAvailabilityChecker(ICommunicator communicator, ICheckUpdateMessagePayloadFactory checkUpdateMessagePayloadFactory, TimeSpan interval, TimeSpan delay)
        {
            this.communicator = communicator;
            this.checkUpdateDelay = delay;
            this.checkUpdateInterval = interval;
            this.checkUpdateMessagePayloadFactory = checkUpdateMessagePayloadFactory;
            // Registering here lets success replies be decoded as soon as the object exists,
            // before any timer starts.
            MessageSerializer.RegisterMessage(DevMessages.DevCheckUpdateSuccessDescriptor);
            this.communicator.RegisterMessageHandler(this, "DEV.CHECK_UPDATE.SUCCESS", null);
        }

        public void StartRecurrentUpdateCheck()
        {
            // Later calls keep the first timer and do nothing.
            if (this.updateCheckTimer == null)
            {
                this.updateCheckTimer = new OneShotTimer();
                this.updateCheckTimer.Elapsed += delegate { this.OnRecurrentUpdateCheck(); };
                this.updateCheckTimer.Start(this.checkUpdateDelay);
            }
        }

        private void OnRecurrentUpdateCheck()
        {
            bool sentSuccessully =this.CheckForUpdate();
            // Example: with a 60-minute interval and a 5-minute delay, a skipped or failed check
            // retries after 5 minutes and a sent one after 60.
            TimeSpan timerInterval = sentSuccessully ? this.checkUpdateInterval : this.checkUpdateDelay;
            // Dispose nulls the field, so a firing after Dispose does not re-arm.
            if (this.updateCheckTimer != null)
            {
                this.updateCheckTimer.Start(timerInterval);
            }
        }

        /// <summary>
        /// sendEmptyManifestChecksum bypasses the per-user throttle and is passed on to the payload
        /// factory.
        /// </summary>
        public bool CheckForUpdate(bool sendEmptyManifestChecksum = false)
        {
            // Returns false whenever a regular user can authenticate; otherwise the anonymous
            // identity must be authenticated or able to authenticate.
            if (communicator.CanUserAuthenticate()) { return false; }

            if (!communicator.IsAnonymousUserAuthenticated() && !communicator.CanAnonymousUserAuthenticate()) { return false; }

            string loggedUserSid = SessionUtils.GetLoggedOnUserSid();

            if (String.IsNullOrEmpty(loggedUserSid) || (!ShouldSendCheckForUpdate(loggedUserSid) && !sendEmptyManifestChecksum)) { return false; }

            CheckUpdateMessagePayload payload = this.checkUpdateMessagePayloadFactory.CreateUpdateMessagePayload(loggedUserSid, sendEmptyManifestChecksum);

            try
            {
                var success = this.communicator.SendMessageWithoutAuthentication(Message.CreateMessage("DEV.CHECK_UPDATE", payload));

                if(success)
                {
                    this.logger.Value.Debug("Checking for available udpate...");
                }

                // Recorded even when the send reports failure, so the throttle still applies; a
                // thrown BackendAuthenticationException skips this, so the next firing may retry.
                SaveLastCheckedUpdateForCurrentUser(loggedUserSid);

                return success;
            }
            catch (BackendAuthenticationException ex)
            {
                this.logger.Value.Warn("Checking for available udpate failed. Reason: {0}", ex.Reason);
                return false;
            }
        }

        private void SaveLastCheckedUpdateForCurrentUser(string currentLoggedUser)
        {
            lastUpdateChecked[currentLoggedUser] = DateTime.Now;
        }

        private bool ShouldSendCheckForUpdate(string currentLoggedUser)
        {
            DateTime lastUpdateCheckTime;
            lastUpdateChecked.TryGetValue(currentLoggedUser, out lastUpdateCheckTime);
            // A missing SID leaves default(DateTime), meaning never checked.
            if(default(DateTime) == lastUpdateCheckTime) { return true; }

            // Example: with a 60-minute interval, a check 45 minutes ago gives false and one 61
            // minutes ago gives true.
            return (DateTime.Now - lastUpdateCheckTime).TotalMinutes > this.checkUpdateInterval.TotalMinutes;
        }

        /// <summary>
        /// The disposed flag makes repeated calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (this.updateCheckTimer != null)
                    {
                        this.updateCheckTimer.Dispose();
                        this.updateCheckTimer = null;
                    }
                }
                this.disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The success reply registered in the constructor is matched here with no further action.
        /// </summary>
        public void HandleMessage(string command, string message, MessageAcl messageAcl)
        {
            switch (command)
            {
                case "DEV.CHECK_UPDATE.SUCCESS":
                    break;
            }
        }
    }
}
