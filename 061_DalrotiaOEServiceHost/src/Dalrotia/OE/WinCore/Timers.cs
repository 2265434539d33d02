// The two composite timers the service host creates (TimeoutTimer, DelayedTimer) and the first
// commit lacks; built on WinCore's PeriodicTimer and OneShotTimer.
using System;
using System.ComponentModel.Composition;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.WinCore
{
    /// <summary>Raises Elapsed every interval until the timeout has passed (or Stop is called).</summary>
    [Export(typeof(Dalrotia.OE.WinCore.Interface.ITimeoutTimer))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class TimeoutTimer : Dalrotia.OE.WinCore.Interface.ITimeoutTimer
    {
        /// <summary>
        /// Supplies the repeated ticks, while timeoutTimer ends the whole run.
        /// </summary>
        private readonly IPeriodicTimer periodicTimer;
        private readonly IOneShotTimer timeoutTimer;
        /// <summary>
        /// True from Start until Stop, including the Stop that the timeout triggers.
        /// </summary>
        private bool running;

        [ImportingConstructor]
        public TimeoutTimer()
            : this(new PeriodicTimer(), new OneShotTimer())
        {
        }

        public TimeoutTimer(IPeriodicTimer periodicTimer, IOneShotTimer timeoutTimer)
        {
            this.periodicTimer = periodicTimer;
            this.timeoutTimer = timeoutTimer;
            // Re-raises each tick with this object as the sender.
            periodicTimer.Elapsed += (sender, args) => Elapsed?.Invoke(this, EventArgs.Empty);
            // The timeout only stops both timers; it raises no Elapsed of its own.
            timeoutTimer.Elapsed += (sender, args) => Stop();
        }

        public event EventHandler Elapsed;

        public void Start(TimeSpan interval, TimeSpan timeout)
        {
            // Stopping first makes a second Start restart both timers. Start(1 s, 10 s) ticks
            // every second until ten seconds have passed.
            Stop();
            running = true;
            timeoutTimer.Start(timeout);
            periodicTimer.Start(interval);
        }

        public void Stop()
        {
            running = false;
            periodicTimer.Stop();
            timeoutTimer.Stop();
        }

        public bool IsRunning()
        {
            return running;
        }

        public void Dispose()
        {
            Stop();
            periodicTimer.Dispose();
            timeoutTimer.Dispose();
        }
    }

    /// <summary>Raises Elapsed once after a delay, then every interval until stopped.</summary>
    [Export(typeof(IDelayedTimer))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class DelayedTimer : IDelayedTimer
    {
        private readonly IPeriodicTimer periodicTimer;
        private readonly IOneShotTimer delayTimer;
        /// <summary>
        /// Saved by Start for the delay handler, which starts the periodic timer with it.
        /// </summary>
        private TimeSpan interval;

        [ImportingConstructor]
        public DelayedTimer()
            : this(new PeriodicTimer(), new OneShotTimer())
        {
        }

        public DelayedTimer(IPeriodicTimer periodicTimer, IOneShotTimer delayTimer)
        {
            this.periodicTimer = periodicTimer;
            this.delayTimer = delayTimer;
            periodicTimer.Elapsed += (sender, args) => Elapsed?.Invoke(this, EventArgs.Empty);
            delayTimer.Elapsed += (sender, args) =>
            {
                // The periodic timer starts before the first Elapsed, so ticks fall at delay, then
                // delay + interval, then delay + 2 * interval.
                periodicTimer.Start(interval);
                Elapsed?.Invoke(this, EventArgs.Empty);
            };
        }

        public event EventHandler Elapsed;

        public void Start(TimeSpan delay, TimeSpan interval)
        {
            this.interval = interval;
            delayTimer.Start(delay);
        }

        /// <summary>IDelayedTimer names the interval first (OnlineRecurrentTimer).</summary>
        void IDelayedTimer.Start(TimeSpan interval, TimeSpan delay) => Start(delay, interval);

        public void Stop()
        {
            delayTimer.Stop();
            periodicTimer.Stop();
        }

        public void Dispose()
        {
            Stop();
            periodicTimer.Dispose();
            delayTimer.Dispose();
        }
    }
}
