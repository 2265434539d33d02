// The base of OneShotTimer and PeriodicTimer (first commit lacks it), on System.Timers.Timer.
using System;

namespace Dalrotia.OE.WinCore
{
    public abstract class SystemTimersBasedTimer : Dalrotia.OE.WinCore.Interface.ITimer, IDisposable
    {
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so handlers do not run on
        /// the thread that called Start.
        /// </summary>
        private readonly System.Timers.Timer timer = new System.Timers.Timer();

        protected SystemTimersBasedTimer(bool autoReset)
        {
            timer.AutoReset = autoReset;
            timer.Elapsed += (sender, args) =>
            {
                // For a one-shot timer, IsRunning is cleared before the handlers run, so a handler
                // may call Start again and leave it true.
                if (!timer.AutoReset)
                    IsRunning = false;
                Elapsed?.Invoke(this, EventArgs.Empty);
            };
        }

        public event EventHandler Elapsed;

        public bool IsRunning { get; private set; }

        public void Start(TimeSpan interval)
        {
            // Stopping first restarts the countdown from now with the new interval.
            timer.Stop();
            // Timer.Interval must be positive, so zero or negative spans become 1 ms;
            // TimeSpan.Zero fires after about 1 ms.
            timer.Interval = Math.Max(1, interval.TotalMilliseconds);
            IsRunning = true;
            timer.Start();
        }

        public void Stop()
        {
            timer.Stop();
            IsRunning = false;
        }

        public void Dispose()
        {
            Stop();
            timer.Dispose();
        }
    }
}
