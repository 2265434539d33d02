using System;
using System.Threading;

using Dalrotia.Acp.Endpoints.NamedPipe;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.Systray
{
    /// <summary>
    /// Behaviour to automatically reconnect to the service in case the connection gets lost
    /// </summary>
    public class ReconnectBehaviour : IDisposable
    {
        public class ReconnectEventArgs : EventArgs
        {
            public ReconnectEventArgs(bool wcfConnectionReestablished, bool acpConnectionReestablished)
            {
                WcfConnectionReestablished = wcfConnectionReestablished;
                AcpConnectionReestablished = acpConnectionReestablished;
            }

            /// <summary>
            /// Gets a value indicating whether the WCF connection was reestablished.
            /// </summary>
            public bool WcfConnectionReestablished { get; private set; }

            /// <summary>
            /// Gets a value indicating whether the ACP connection was reestablished.
            /// </summary>
            public bool AcpConnectionReestablished { get; private set; }
        }

        /// <summary>
        /// Gets fired when the current gui process needs a restart.
        /// </summary>
        public event EventHandler RestartRequired;

        /// <summary>
        /// Gets fired if the connections have been reestablished.
        /// </summary>
        public event EventHandler<ReconnectEventArgs> Reconnected;

        /// <summary>
        /// The logger is resolved on first use only.
        /// </summary>
        private readonly Dalrotia.OE.WinCore.Lazy<ILogger> logger = new Dalrotia.OE.WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        private readonly ICommunicatorClientProxy communicatorClientProxy;
        private readonly INamedPipeAdapter namedPipeAdapter;
        private readonly IServiceStatusMonitor serviceStatusMonitor;
        private readonly Timer timer;
        private bool disposed;

        public ReconnectBehaviour(
            ICommunicatorClientProxy communicatorClientProxy,
            INamedPipeAdapter namedPipeAdapter,
            IServiceStatusMonitor serviceStatusMonitor,
            TimeSpan initialTimeout,
            TimeSpan recurrentTimeout)
        {
            this.communicatorClientProxy = communicatorClientProxy;
            this.namedPipeAdapter = namedPipeAdapter;
            this.serviceStatusMonitor = serviceStatusMonitor;
            this.serviceStatusMonitor.StatusChanged += this.OnServiceStatusMonitorStatusChanged;
            // The first check runs after initialTimeout, then every recurrentTimeout on a
            // thread-pool thread, so callbacks may overlap with each other and with Dispose.
            this.timer = new Timer(this.OnTimerElapsed, null, initialTimeout, recurrentTimeout);
        }

        /// <summary>
        /// Occurs when the timer elapses.
        /// </summary>
        /// <param name="state">The state.</param>
        private void OnTimerElapsed(object state)
        {
            // A callback already queued when Dispose runs still arrives; this flag stops it from
            // reconnecting.
            if (this.disposed)
            {
                return;
            }

            // True when the proxy is not connected, which means the WCF channel needs
            // reconnecting.
            var isWcfConnected = this.communicatorClientProxy.IsConnected == false;
            var isAcpConnectionClosed = this.namedPipeAdapter.ConnectionState == NamedPipeConnectionState.Closed;

            // Reconnects only while the service is running and this process belongs to the active
            // session user; otherwise the attempt waits for a later tick.
            if ((isWcfConnected || isAcpConnectionClosed)
                && this.serviceStatusMonitor.Status == WindowsServiceStatus.Running
                && SessionUtils.IsProcessUserCurrentActiveUser())
            {
                this.Reconnect(isWcfConnected, isAcpConnectionClosed);
            }
        }

        /// <summary>
        /// Tries to reconnect.
        /// </summary>
        /// <param name="reconnectWcfChannel">if set to <c>true</c> [reconnect WCF channel].</param>
        /// <param name="reconnectAcpChannel">if set to <c>true</c> [reconnect ACP channel].</param>
        private void Reconnect(bool reconnectWcfChannel, bool reconnectAcpChannel)
        {
            // When the WCF connect fails, the ACP channel is not tried and a restart is requested
            // instead.
            if (reconnectWcfChannel && this.communicatorClientProxy.Connect() == false)
            {
                this.RestartRequired.SafeInvoke(this, EventArgs.Empty);
                return;
            }

            // Any exception from the pipe reconnect is turned into a restart request rather than
            // escaping the timer thread.
            try
            {
                if (reconnectAcpChannel)
                {
                    this.namedPipeAdapter.Reconnect();
                }
            }
            catch (Exception)
            {
                this.RestartRequired.SafeInvoke(this, EventArgs.Empty);
                return;
            }

            // Reached only when every requested channel came back; the flags report which ones
            // were reconnected.
            this.Reconnected.SafeInvoke(this, new ReconnectEventArgs(reconnectWcfChannel, reconnectAcpChannel));
        }

        /// <summary>
        /// Occurs when the service status monitor status changes.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="statusChangedEventArgs">The <see cref="Dalrotia.OE.WinCore.Interface.StatusChangedEventArgs&lt;WindowsServiceStatus&gt;"/> instance containing the event data.</param>
        private void OnServiceStatusMonitorStatusChanged(object sender, StatusChangedEventArgs<WindowsServiceStatus> statusChangedEventArgs)
        {
            this.logger.Value.Debug("ServiceHost state changed to {0}", statusChangedEventArgs.NewStatus);

            // A service that is running again asks for a GUI restart instead of reconnecting in
            // place; other states are only logged.
            if (statusChangedEventArgs.NewStatus == WindowsServiceStatus.Running)
            {
                this.RestartRequired.SafeInvoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Basic dispose with condition
        /// </summary>
        /// <param name="isDisposing">true if called by Dispose()</param>
        protected virtual void Dispose(bool isDisposing)
        {
            // Runs once; later calls do nothing. The status subscription is left in place.
            if (isDisposing && !this.disposed)
            {
                this.disposed = true;
                this.timer.Dispose();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
        }
    }
}
