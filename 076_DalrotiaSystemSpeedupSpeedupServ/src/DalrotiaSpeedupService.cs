using System;
using System.ComponentModel;
using System.ServiceProcess;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.OE.WinCore;
using Dalrotia.SystemSpeedup.SpeedupService.Services;

namespace Dalrotia.SystemSpeedup.SpeedupService
{
    /// <summary>
    /// Forwards service control and system notifications to subscribers through events, logging
    /// each one before raising it.
    /// </summary>
    class DalrotiaSpeedupService : ServiceBase
    {
        #region Variables

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components;

        #endregion

        #region Events

        /// <summary>
        /// Occurs when [power event].
        /// </summary>
        public event EventHandler<PowerBroadcastStatusEventArgs> PowerEvent;

        /// <summary>
        /// Occurs when [session change].
        /// </summary>
        public event EventHandler<SessionChangeEventArgs> SessionChange;

        /// <summary>
        /// Occurs when [service start].
        /// </summary>
        public event EventHandler<ServiceStartEventArgs> ServiceStart;

        /// <summary>
        /// Occurs when [service stop].
        /// </summary>
        public event EventHandler<EventArgs> ServiceStop;

        /// <summary>
        /// Occurs when [shutdown].
        /// </summary>
        public event EventHandler<EventArgs> Shutdown;

        #endregion

        #region Constructor

        public DalrotiaSpeedupService()
        {
            // Must run first, because InitializeComponent sets AutoLog to false; the assignments
            // below then override it.
            InitializeComponent();

            // Without these flags the service control manager does not deliver session change or
            // power notifications, and OnSessionChange and OnPowerEvent never run.
            this.CanHandleSessionChangeEvent = true;
            this.CanHandlePowerEvent = true;
            this.CanShutdown = true;
            // Turns automatic event log entries for start, stop and similar commands back on after
            // InitializeComponent turned them off.
            this.AutoLog = true;

            Log.Info(LogModule.ServiceLifecycle, "DalrotiaSpeedupService initialized Components", false);
        }

        #endregion

        #region Methods

        /// <summary>
        /// When implemented in a derived class, executes when the computer's power status has changed.
        /// </summary>
        /// <param name="powerStatus">
        /// A <see cref="T:System.ServiceProcess.PowerBroadcastStatus"/> that indicates a notification of system power status change.
        /// </param>
        /// <returns>
        /// true if the handle is processed; otherwise, false.
        /// </returns>
        protected override bool OnPowerEvent(PowerBroadcastStatus powerStatus)
        {
            Log.Info(LogModule.ServiceEvents, "Event: OnPowerEvent", false);

            // Subscribers run synchronously before the result is returned to the system, so a slow
            // handler delays the power notification reply.
            this.PowerEvent.SafeInvoke(this, new PowerBroadcastStatusEventArgs(powerStatus));

            // The subscribers' outcome is not used; the return value always comes from the base
            // implementation.
            return base.OnPowerEvent(powerStatus);
        }

        /// <summary>
        /// Executes when a change event is received from a Terminal Server session.
        /// </summary>
        /// <param name="changeDescription">A <see cref="T:System.ServiceProcess.SessionChangeDescription"/> that identifies the change type.</param>
        protected override void OnSessionChange(SessionChangeDescription changeDescription)
        {
            Log.Info(LogModule.ServiceEvents, "Event: OnSessionChange", false);

            // Raised before the base handler runs, on the same thread that delivered the
            // notification.
            this.SessionChange.SafeInvoke(this, new SessionChangeEventArgs(changeDescription));

            base.OnSessionChange(changeDescription);
        }

        /// <summary>
        /// Executes when a Start command is sent to the service by the SCM or when the operating system starts (for a service that starts automatically). Specifies actions to take when the service starts.
        /// </summary>
        /// <param name="args">Data passed by the start command.</param>
        protected override void OnStart(string[] args)
        {
            Log.Info(LogModule.ServiceEvents, "Event: OnStart", false);

            // OnStart must return promptly for the service to be reported as running, so
            // subscribers should not block here.
            this.ServiceStart.SafeInvoke(this, new ServiceStartEventArgs(args));
        }

        /// <summary>
        /// Executes when a Stop command is sent to the service by the SCM. Specifies actions to take when a service stops running.
        /// </summary>
        protected override void OnStop()
        {
            Log.Info(LogModule.ServiceEvents, "Event: OnStop", false);

            // A new EventArgs instance is created for each raise; subscribers receive no
            // stop-specific data.
            this.ServiceStop.SafeInvoke(this, new EventArgs());
        }

        /// <summary>
        /// When implemented in a derived class, executes when Windows is shutting down. Specifies what should occur immediately prior to the system shutting down.
        /// </summary>
        protected override void OnShutdown()
        {
            // Shutdown is raised instead of ServiceStop when Windows shuts down, so subscribers
            // needing cleanup should handle both.
            Log.Info(LogModule.ServiceEvents, "Event: OnShutdown", false);

            this.Shutdown.SafeInvoke(this, new EventArgs());
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">True if managed resources should be disposed, otherwise false.</param>
        protected override void Dispose(bool disposing)
        {
            // Logged before disposal so the entry is written even if disposing components throws.
            Log.Info(LogModule.ServiceLifecycle, "Service Dispose", false);

            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.AutoLog = false;
            this.ServiceName = "DalrotiaSpeedupService";
        }

        #endregion
    }
}
