/*
 * Watches the current process for an attached debugger and raises an event whenever that state
 * changes. It is exported through MEF both as a debugger monitor and as a service module. Start
 * records the current state as a baseline and starts the injected periodic timer. On each tick,
 * whose handler is wired in the constructor, the state is checked again and compared with the
 * stored flag to raise DebuggerAttached or DebuggerUnattached, then the flag is updated. Stop
 * halts the timer but keeps the flag, and a later Start takes a fresh baseline.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Security.Permissions;
using System.ServiceProcess;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.WinCore.Utility
{
    [Export(typeof(IDebuggerMonitor))]
    [Export(typeof(IServiceModule))]
    public class DebuggerMonitor : IDebuggerMonitor, IServiceModule
    {
        private readonly IPeriodicTimer periodicTimer;

        /// <summary>
        /// Debugger state seen at the last check; each new reading is compared with it so that
        /// events fire on changes rather than on every tick.
        /// </summary>
        private bool oldDebuggerAttachedFlag;

        private Process currentProcess;

        [ImportingConstructor]
        public DebuggerMonitor(IPeriodicTimer periodicTimer)
        {
            this.periodicTimer = periodicTimer;
            this.periodicTimer.Elapsed += TimerElapsed;
        }

        public event EventHandler DebuggerAttached;

        public event EventHandler DebuggerUnattached;

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification="This call site is trusted.")]
        public Process CurrentProcess
        {
            get
            {
                // The process object is fetched once and reused for every later check.
                if (currentProcess == null)
                {
                    currentProcess = Process.GetCurrentProcess();
                }

                return currentProcess;
            }
        }

        public string Name
        {
            get { return "DebuggerMonitor"; }
        }

        [SecurityPermission(SecurityAction.Demand, ControlThread = true, UnmanagedCode = true)]
        public bool IsDebuggerAttached()
        {
            return Debugger.IsAttached || ProcessUtils.CheckRemoteDebuggerPresent(CurrentProcess.Handle);
        }

        public bool Start()
        {
            return Start(TimeSpan.FromSeconds(5));
        }

        public bool Start(TimeSpan interval)
        {
            // Taking the baseline here means a debugger that is already attached at start raises
            // no event on the first tick.
            oldDebuggerAttachedFlag = IsDebuggerAttached();

            periodicTimer.Start(interval);

            return true;
        }

        public bool Stop()
        {
            periodicTimer.Stop();
            return true;
        }

        public void OnSessionChange(int sessionId, SessionChangeReason reason)
        {
            // Not interested.
        }

        private void TimerElapsed(object sender, EventArgs e)
        {
            bool isDebuggerAttached = IsDebuggerAttached();

            if (DebuggerHasBeenAttached(isDebuggerAttached))
            {
                DebuggerAttached.SafeInvoke(this, new EventArgs());
            }

            if (DebuggerHasBeenUnattached(isDebuggerAttached))
            {
                DebuggerUnattached.SafeInvoke(this, new EventArgs());
            }

            // Storing the reading last makes each transition fire exactly once. For example, with
            // a false baseline, ticks reading true, true, false raise Attached on the first tick,
            // nothing on the second and Unattached on the third.
            oldDebuggerAttachedFlag = isDebuggerAttached;
        }

        private bool DebuggerHasBeenAttached(bool isDebuggerAttached)
        {
            return !oldDebuggerAttachedFlag & isDebuggerAttached;
        }

        private bool DebuggerHasBeenUnattached(bool isDebuggerAttached)
        {
            return oldDebuggerAttachedFlag && !isDebuggerAttached;
        }
    }
}
