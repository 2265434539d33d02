/*
 * Reports the configured bundle id to the backend as a deploy request, repeating on a timer until
 * the backend answers. SendBundleId reads the id from shared settings and skips sending when it is
 * empty or equal to the last id stored as sent. When a success or error reply arrives through
 * HandleMessage, the current id is saved as sent and the timer stops. Later sends with the same id
 * are skipped until the stored bundle id changes. Message handlers are registered in the
 * constructor and unregistered on dispose.
 */
using System;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Utility;
using Message = Dalrotia.OE.WinCore.Interface.Message;

namespace Dalrotia.OE.ServiceHost
{
    public class BundleIdReporter : IMessageHandler, IDisposable
    {
        private readonly ICommunicator communicator;
        private ITimeoutTimer timeoutTimer;
        private bool disposed;

        /// <summary>
        /// The logger is created on first use of Value, not during construction.
        /// </summary>
        private readonly Dalrotia.OE.WinCore.Lazy<ILogger> logger = new Dalrotia.OE.WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        public BundleIdReporter(ICommunicator communicator, ITimeoutTimer timeoutTimer)
        {
            this.communicator = communicator;
            this.timeoutTimer = timeoutTimer;
            // Handlers are registered at construction, so replies can be received as soon as the
            // object exists, before any send.
            this.RegisterMessageHandlers();
        }

        private static string GetSentBundleId()
        {
            return OeSharedSettingsAccessor.Get("BundleIdSent");
        }

        private void RegisterMessageHandlers()
        {
            this.communicator.RegisterMessageHandler(this, "SVC.DEPLOY_REQUEST.SUCCESS", null);
            this.communicator.RegisterMessageHandler(this, "SVC.DEPLOY_REQUEST.ERROR", null);
        }
        
        private void UnregisterMessageHandlers()
        {
            Catch.All(() => this.communicator.UnregisterMessageHandler(this, "SVC.DEPLOY_REQUEST.SUCCESS"));
            Catch.All(() => this.communicator.UnregisterMessageHandler(this, "SVC.DEPLOY_REQUEST.ERROR"));
        }

        /// <summary>
        /// Both success and error replies end the sending; in either case the id is recorded as
        /// sent, so an error reply also stops further retries for that id.
        /// </summary>
        public void HandleMessage(string command, string message, MessageAcl messageAcl)
        {
            if (command.Equals("SVC.DEPLOY_REQUEST.SUCCESS") ||
                command.Equals("SVC.DEPLOY_REQUEST.ERROR"))
            {
                this.SaveSentBundleId();
                this.StopSendingBundleId();
            }
        }

        private void StopSendingBundleId()
        {
            this.timeoutTimer.Stop();
        }

        /// <summary>
        /// Stores the id read now, not the one in the sent message; if BundleId changed in between,
        /// the new value is marked as sent.
        /// </summary>
        private void SaveSentBundleId()
        {
            OeSharedSettingsAccessor.Set("BundleIdSent", this.GetBundleId());
        }

        /// <summary>
        /// interval and timeOut are passed to the timeout timer unchanged; each Elapsed runs
        /// SendBundleId, which sends nothing once the id has been recorded as sent.
        /// </summary>
        public void StartSendingBundleId(TimeSpan interval, TimeSpan timeOut)
        {
            this.timeoutTimer.Elapsed += (sender, args) =>
            {
                this.SendBundleId();
            };
            this.timeoutTimer.Start(interval, timeOut);
        }

        /// <summary>
        /// Safe to call repeatedly from the timer, because ShouldSendBundleId filters out ids
        /// already acknowledged.
        /// </summary>
        public void SendBundleId()
        {
            string bundleId = this.GetBundleId();
            if (!ShouldSendBundleId(bundleId))
            {
                return;
            }

            Message<ServiceDeployRequestPayload> message = CommonMessages.GetServiceDeployRequestMessage(bundleId);

            try
            {
                // Authenticated sending is preferred; otherwise an anonymous send is tried, and if
                // neither path is possible the message is silently not sent this round.
                if (this.communicator.CanUserAuthenticate())
                {
                    this.communicator.SendMessageWithAuthentication(message);
                }
                else if(this.communicator.IsAnonymousUserAuthenticated() || this.communicator.CanAnonymousUserAuthenticate())
                {
                    this.communicator.SendMessageWithoutAuthentication(message);
                }
            }
            catch (BackendAuthenticationException bae)
            {
                this.logger.Value.Debug("Could not send bundleId due to backend authentication exception {0}", bae.Message);
            }
            catch (Exception ex)
            {
                this.logger.Value.Warn("Could not send bundleId due to exception {0}", ex);
            }
        }

        /// <summary>
        /// Example: BundleId "A" with BundleIdSent "A" returns false; BundleId "B" with
        /// BundleIdSent "A" or unset returns true; an empty or missing BundleId always returns
        /// false.
        /// </summary>
        private bool ShouldSendBundleId(string bundleId)
        {
            bool isbundleIdValid = !string.IsNullOrEmpty(bundleId);

            string bundleIdSent = GetSentBundleId();

            return isbundleIdValid && bundleIdSent != bundleId;
        }

        private string GetBundleId()
        {
            // A missing setting becomes an empty string, which ShouldSendBundleId treats as
            // invalid.
            return OeSharedSettingsAccessor.Get("BundleId") ?? string.Empty;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Unregisters handlers before disposing the timer; the disposed flag makes a second call
        /// do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    this.UnregisterMessageHandlers();

                    if (this.timeoutTimer != null)
                    {
                        this.timeoutTimer.Dispose();
                        this.timeoutTimer = null;
                    }
                }

                this.disposed = true;
            }
        }
    }
}
