/*
 * Turns Windows session notifications (connect, disconnect, lock, unlock, logon, logoff) into one
 * user status sent to the communicator proxy. The constructor subscribes to the monitor's
 * SessionChanged event. Each message updates two flags and restarts a one-shot timer, so a burst
 * of messages within the delay produces a single update. When the timer fires it disposes itself
 * and calls UpdateUserStatus, which sends the derived state only if it changed and the proxy is
 * connected. Locking the instance guards the timer and the last sent state.
 */
namespace Dalrotia.OE.Systray
{
    using Dalrotia.OE.WinCore;
    using Dalrotia.OE.WinCore.Interface;
    using Dalrotia.OE.WinCore.Utility;

    using Dalrotia.OE.Communicator.Interface;

    using System;
    using System.Threading;

    internal class SessionChangedHandler : IDisposable
    {
        /// <summary>
        /// Milliseconds; used as the timer's due time.
        /// </summary>
        private const int DefaultUpdateStatusDelay = 500;

        private readonly Dalrotia.OE.WinCore.Lazy<ILogger> logger = new Dalrotia.OE.WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        private ICommunicatorClientProxy communicatorClientProxy;

        private ISessionMonitor sessionMonitor;

        /// <summary>
        /// Starts as Unknown, so the first computed state always differs and is sent; it is only
        /// changed after SetUserStatus succeeds.
        /// </summary>
        private SessionState lastSessionState;

        private Timer updateUserStatusTimer;

        private bool sessionConnected;

        private bool sessionLocked;

        public SessionChangedHandler(ICommunicatorClientProxy communicatorClientProxy, ISessionMonitor sessionMonitor)
        {
            this.communicatorClientProxy = communicatorClientProxy;
            this.sessionMonitor = sessionMonitor;

            this.sessionMonitor.SessionChanged += this.SessionMonitor_SessionChanged;

            this.UpdateStatusDelay = SessionChangedHandler.DefaultUpdateStatusDelay;
        }

        internal enum SessionState
        {
            Unknown = 0,

            Connected = 1,

            Disconnected = 2
        }

        public SessionState LastSessionState
        {
            get
            {
                return this.lastSessionState;
            }
        }

        public int UpdateStatusDelay { get; set; }

        /// <summary>
        /// Messages not listed leave both flags unchanged but still restart the timer.
        /// </summary>
        public void SetSessionState(WTSMessage wtsMessage)
        {
            switch (wtsMessage)
            {
                case WTSMessage.WTS_CONSOLE_CONNECT:
                case WTSMessage.WTS_REMOTE_CONNECT:
                    this.sessionConnected = true;
                    break;

                case WTSMessage.WTS_SESSION_UNLOCK:
                    this.sessionLocked = false;
                    break;

                case WTSMessage.WTS_CONSOLE_DISCONNECT:
                case WTSMessage.WTS_REMOTE_DISCONNECT:
                    this.sessionConnected = false;
                    break;

                case WTSMessage.WTS_SESSION_LOCK:
                    this.sessionLocked = true;
                    break;

                case WTSMessage.WTS_SESSION_LOGON:
                    this.sessionLocked = false;
                    this.sessionConnected = true;
                    break;

                // Logoff clears both conditions, so the state stays Disconnected until a later
                // connect or logon, even if an unlock arrives.
                case WTSMessage.WTS_SESSION_LOGOFF:
                    this.sessionLocked = true;
                    this.sessionConnected = false;
                    break;
            }

            this.UpdateUserStatusDelayed();
        }

        private void UpdateUserStatusDelayed()
        {
            lock (this)
            {
                // The first message creates the timer; later ones before it fires push the due
                // time back. With a 500 ms delay, a lock at 0 ms and an unlock at 300 ms give one
                // update at about 800 ms, using the final flags.
                if (this.updateUserStatusTimer == null)
                {
                    this.updateUserStatusTimer = new Timer(
                        o =>
                        {
                            lock (this)
                            {
                                // Checked again under the lock because Dispose may already have
                                // cleared the field.
                                if (this.updateUserStatusTimer != null)
                                {
                                    this.updateUserStatusTimer.Dispose();
                                    this.updateUserStatusTimer = null;
                                }
                            }

                            // Runs outside this lock; UpdateUserStatus takes its own.
                            this.UpdateUserStatus();
                        },
                        null,
                        this.UpdateStatusDelay,
                        Timeout.Infinite);
                }
                else
                {
                    this.updateUserStatusTimer.Change(this.UpdateStatusDelay, Timeout.Infinite);
                }
            }
        }

        private void UpdateUserStatus()
        {
            // Connected only when both hold, for example connected but locked gives Disconnected.
            SessionState updateTo = (this.sessionConnected && !this.sessionLocked) ? SessionState.Connected : SessionState.Disconnected;

            lock (this)
            {
                // When the proxy is not connected nothing is sent and lastSessionState is kept, so
                // the change is sent on a later notification.
                if (updateTo == this.lastSessionState || this.communicatorClientProxy.IsConnectedToCommunicator == false)
                {
                    return;
                }

                try
                {
                    UserStatus status = updateTo == SessionState.Connected ? UserStatus.Connected : UserStatus.HasDisconnected;
                    this.communicatorClientProxy.SetUserStatus(status);
                    this.lastSessionState = updateTo;
                }
                catch (Exception exc)
                {
                    // The exception is logged and swallowed; lastSessionState stays unchanged, so
                    // the next notification tries again.
                    this.logger.Value.Error(exc, "Failed to set the user status.");
                }
            }
        }

        private void SessionMonitor_SessionChanged(object sender, EventArgs<WTSMessage> e)
        {
            this.SetSessionState(e.Value);
        }

        #region IDisposable Members

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Cancels a pending delayed update; with disposing false nothing is released.
            if (disposing && this.updateUserStatusTimer != null)
            {
                this.updateUserStatusTimer.Dispose();
                this.updateUserStatusTimer = null;
            }
        }

        #endregion
    }
}
