/*
 * Windows service shell that turns ServiceBase lifecycle callbacks into plain .NET events. Hosting
 * code can subscribe to start, stop, shutdown, power and session changes.
 */
using System;
using System.ServiceProcess;

namespace Dalrotia.OE.ServiceHost
{
    public class WindowsService : ServiceBase
    {
        public WindowsService(string serviceName)
        {
            ServiceName = serviceName;
            // These flags must be set for session, power and shutdown notifications to reach the
            // overrides below.
            CanHandleSessionChangeEvent = true;
            CanHandlePowerEvent = true;
            CanShutdown = true;
            AutoLog = true;
        }

        public event EventHandler<PowerBroadcastStatusEventArgs> PowerEvent;

        public event EventHandler<SessionChangeEventArgs> SessionChange;

        public event EventHandler<ServiceStartEventArgs> ServiceStart;

        public event EventHandler<EventArgs> ServiceStop;

        public event EventHandler<EventArgs> Shutdown;


        protected override bool OnPowerEvent(PowerBroadcastStatus powerStatus)
        {
            PowerEvent?.Invoke(this, new PowerBroadcastStatusEventArgs(powerStatus));

            // Power and session events still call the base implementation after raising their
            // event. Start, stop and shutdown only raise theirs, and do nothing when there is no
            // subscriber.
            return base.OnPowerEvent(powerStatus);
        }

        protected override void OnSessionChange(SessionChangeDescription changeDescription)
        {
            SessionChange?.Invoke(this, new SessionChangeEventArgs(changeDescription));

            base.OnSessionChange(changeDescription);
        }

        protected override void OnStart(string[] args)
        {
            ServiceStart?.Invoke(this, new ServiceStartEventArgs(args));
        }

        protected override void OnStop()
        {
            ServiceStop?.Invoke(this, new EventArgs());
        }

        protected override void OnShutdown()
        {
            Shutdown?.Invoke(this, new EventArgs());
        }
    }
}
