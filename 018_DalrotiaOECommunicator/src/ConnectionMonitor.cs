using System;
using System.ComponentModel.Composition;
using System.ServiceProcess;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore.Utility;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore;

namespace Dalrotia.OE.Communicator
{
    /// <summary>
    /// Exported both as the monitor and as a service module, so the service host may treat it as a
    /// module with Start and Stop.
    /// </summary>
    [Export(typeof(IConnectionMonitor))]
    [Export(typeof(IServiceModule))]
    public class ConnectionMonitor : IConnectionMonitor, IDisposable, IServiceModule
    {
        private const int DefaultPollingInterval = 10000; // 10 seconds
        private readonly IMonitoredConnection monitoredConnection;
        private readonly IInternetConnectionMonitor internetConnectionMonitor;
        private System.Timers.Timer pollingTimer;
        private bool disposed;
        private readonly WinCore.Lazy<ILogger> logger = new WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);
        private System.Timers.Timer randomTimeBeforeReconnectTimer = new System.Timers.Timer();
        /// <summary>
        /// Upper bound for the random delay before a reconnect; 0 turns the delay off and
        /// reconnects immediately.
        /// </summary>
        private int maxWaitBeforeReconnectMs = 60000; 

        [ImportingConstructor]
        public ConnectionMonitor(IMonitoredConnection monitoredConnection,
            IInternetConnectionMonitor internetConnectionMonitor)
        {
            this.monitoredConnection = monitoredConnection;

            this.internetConnectionMonitor = internetConnectionMonitor;

            PollingInterval = DefaultPollingInterval;

            // Monitoring stays off until the connection raises ConnectionMonitoringChanged with
            // true.
            Enabled = false;

            this.monitoredConnection.ConnectionMonitoringChanged += Communicator_ConnectionMonitoringChanged;
            this.monitoredConnection.ConnectionStateChanged += Communicator_ConnectionStateChanged;
            randomTimeBeforeReconnectTimer.Elapsed += RandomTimeBeforeReconnectTimerOnElapsed;

            if (this.internetConnectionMonitor != null)
            {
                this.internetConnectionMonitor.StatusChanged += InternetConnectionMonitor_StatusChanged;
            }
        }

        /// <summary>
        /// Name of the Service
        /// </summary>
        public string Name
        {
            get { return "ConnectionMonitor"; }
        }

        /// <summary>
        /// When Connection is reopened - wait some random time between 1 and x milliseconds
        /// ass we do not want that all users hit the server in the same moment after e.g. a backend 
        /// restart 
        /// </summary>
        public int MaxWaitBeforeReconnectMs
        {
            get { return this.maxWaitBeforeReconnectMs; }
            set { this.maxWaitBeforeReconnectMs = value; }
        }

        /// <summary>
        /// Get Flag if we need to Monitor the Connection
        /// </summary>
        public bool Enabled { get; internal set; }

        /// <summary>
        /// Polling interval how often we should verify if the connection is ok
        /// result in milliseconds
        /// </summary>
        public int PollingInterval { get; internal set; }

        /// <summary>
        /// Reacts only when the connection reports Connected while IsClosed() still holds; in that
        /// case a delayed reopen is scheduled.
        /// </summary>
        private void Communicator_ConnectionStateChanged(object sender, StatusChangedEventArgs<ConnectionState> e)
        {
            if (disposed)
            {
                return;
            }

            //Get notified when we change from closed to connected
            //we only need to verify in that case until we became connected
            //reset the pollinTimer to NOW
            if (e.NewStatus == ConnectionState.Connected &&
                this.monitoredConnection.IsClosed())
            {
                this.HandleConnectionClosed();
            }
        }

        /// <summary>
        /// The polling timer is paused before the random wait and resumed after the reopen, so
        /// polling cannot reopen the connection during the wait.
        /// </summary>
        private void HandleConnectionClosed()
        {
            if (disposed)
            {
                return;
            }

            if (ReopenConnectionIsEnabled())
            {
                PausePollingTimer();
                WaitRandomTimeAndReconnect();
            }
        }

        // check if reopening the connection is allowed or not
        bool ReopenConnectionIsEnabled()
        {
            return this.Enabled && InternetConnectionIsEnabled();
        }

        /*
         * Handling of internetConnectionMonitor may be either enabled or disabled
         * returns true if there is no internetConnectionMonitor 
         * or if this is enabled and connection is active
         */
        bool InternetConnectionIsEnabled()
        {
            // With no internet monitor present, internet access is assumed to be available.
            return (this.internetConnectionMonitor == null) ||
                   (this.internetConnectionMonitor.LastKnownStatus == InternetConnectionStatus.Connected);
        }

        /// <summary>
        /// Wait some random time, then start polling
        /// </summary>
        internal void WaitRandomTimeAndReconnect()
        {
            // Checked first because Random.Next(1, 0) would throw, since the upper bound would be
            // below the lower bound.
            if (this.maxWaitBeforeReconnectMs == 0)
            {
                this.ReconnectAfterConnectionClosed();
                return;
            }
            
            this.StartRandomWaitReconnectTimer();
        }

        private void StartRandomWaitReconnectTimer()
        {
            this.randomTimeBeforeReconnectTimer.Interval = this.GetRandomWaitTime();
            // Fires once per closed connection instead of repeating.
            this.randomTimeBeforeReconnectTimer.AutoReset = false;
            this.randomTimeBeforeReconnectTimer.Enabled = true;
        }

        internal int GetRandomWaitTime()
        {
            // The upper bound is exclusive, so with 60000 the delay is between 1 and 59999 ms. A
            // value of 1 would make Next return 1, and negative values would throw.
            return new Random().Next(1, this.maxWaitBeforeReconnectMs);
        }

        private void RandomTimeBeforeReconnectTimerOnElapsed(object sender, System.Timers.ElapsedEventArgs 
            elapsedEventArgs)
        {
            ReconnectAfterConnectionClosed();
        }

        private void ReconnectAfterConnectionClosed()
        {
            logger.Value.Debug("HandleConnectionClosed - try to connect to back-end again");
            monitoredConnection.ReopenConnection();
            ResumePollingTimer();
        }

        protected void InternetConnectionMonitor_StatusChanged(object sender, EventArgs e)
        {
            if (disposed)
            {
                return;
            }

            var newStatus = this.internetConnectionMonitor.LastKnownStatus;
            // Losing internet access closes the backend connection right away; when access
            // returns, it is reopened at once, without the random delay.
            if (newStatus == InternetConnectionStatus.Disconnected)
            {
                // Force close the backend connection if the internet connection is lost
                monitoredConnection.CloseConnections();
            }
            else if (newStatus == InternetConnectionStatus.Connected &&
                    Enabled
                )
            {
                //try to re open connection in case internet connection becomes available again
                logger.Value.Debug("InternetConnectionStatus.Connected - try to connect to back-end again");
                monitoredConnection.ReopenConnection();
            }
        }

        private void Communicator_ConnectionMonitoringChanged(object sender, StatusChangedEventArgs<bool> e)
        {
            if (disposed)
            {
                return;
            }

            // The flag is set from the event before the timer is changed, so later checks of
            // Enabled see the new state.
            Enabled = e.NewStatus;

            if (Enabled)
            {
                StartBackEndConnectionMonitorTimer();
            }
            else
            {
                //Stop connection monitoring
                StopPollingTimer();
            }
        }

        private void StopPollingTimer()
        {
            if (this.pollingTimer != null)
            {
                // Closing drops the timer completely; the next enable creates a new one with the
                // current PollingInterval.
                this.pollingTimer.Close();
                this.pollingTimer = null;
            }
        }

        internal void StartBackEndConnectionMonitorTimer()
        {
            // Never creates a second timer while one exists, so repeated enable events do not
            // stack up polling.
            if (this.pollingTimer == null)
            {
                // The interval is read only when the timer is created; changing PollingInterval
                // later does not affect a running timer.
                this.pollingTimer = new System.Timers.Timer(this.PollingInterval);
                this.pollingTimer.AutoReset = true;
                this.pollingTimer.Elapsed += this.MonitorBackEndConnection;
                this.pollingTimer.Enabled = true;
            }
        }

        private void PausePollingTimer()
        {
            if (this.pollingTimer != null)
            {
                this.pollingTimer.Enabled = false;
            }
        }

        private void ResumePollingTimer()
        {
            if (this.pollingTimer != null)
            {
                this.pollingTimer.Enabled = true;
            }
        }

        private void MonitorBackEndConnection(object source, System.Timers.ElapsedEventArgs e)
        {
            if (disposed)
            {
                return;
            }

            try
            {
                // Paused while a reopen runs, so a slow reopen cannot overlap the next tick.
                // Resumed in finally, even if the reopen throws.
                this.PausePollingTimer();
                if (this.monitoredConnection.IsClosed() && Enabled && InternetConnectionIsEnabled())
                {
                    logger.Value.Debug("Polling timer - try to connect to back-end again");
                    this.monitoredConnection.ReopenConnection();
                }
            }
            finally
            {
                //Set back to previous state
                this.ResumePollingTimer();
            }
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the timers are released here. Event handlers on the connection and the internet
        /// monitor stay attached, and the disposed flag makes those handlers return early.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            if (disposing)
            {
                // Dispose managed resources
                if (this.pollingTimer != null)
                {
                    this.pollingTimer.Dispose();
                    this.pollingTimer = null;
                }

                if (this.randomTimeBeforeReconnectTimer != null)
                {
                    this.randomTimeBeforeReconnectTimer.Dispose();
                    this.randomTimeBeforeReconnectTimer = null;
                }

                // Set only on the disposing path, so a call with false leaves the instance usable.
                disposed = true;
            }
        }

        public bool Start()
        {
            return true;
        }

        public bool Stop()
        {
            return true;
        }

        public void OnSessionChange(int sessionId, SessionChangeReason reason)
        {
            //Do not need to handle natively.
        }
    }
}
