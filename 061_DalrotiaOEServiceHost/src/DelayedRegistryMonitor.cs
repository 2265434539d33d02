/*
 * Wraps a registry key watcher so that a burst of raw change notifications becomes a single
 * KeyChanged event. Each raw change restarts a one-shot timer, and the event fires only after the
 * watcher has been quiet for the full interval. Example: with a 2 s interval and changes at 0, 0.5
 * and 1.0 s, one event fires at about 3.0 s.
 */
namespace Dalrotia.OE.ServiceHost
{
    using System;
    using Dalrotia.OE.WinCore;
    using Dalrotia.OE.WinCore.Utility;

    public class DelayedRegistryMonitor : IMonitor
    {
        private readonly IRegistryKeyWatcher registryKeyWatcher;
        private readonly OneShotTimer delayedChangeEventTimer;
        private readonly TimeSpan watcherInterval;

        public DelayedRegistryMonitor(IRegistryKeyWatcher registryKeyWatcher, TimeSpan watchInterval)
        {
            this.registryKeyWatcher = registryKeyWatcher;
            this.registryKeyWatcher.KeyChanged += this.WatcherOnKeyChanged;
            this.watcherInterval = watchInterval;

            // The timer is created idle. It runs only after the first raw change.
            this.delayedChangeEventTimer = new OneShotTimer();
            this.delayedChangeEventTimer.Elapsed += this.DelayedChangeEventTimerOnElapsed;
        }

        public event EventHandler<EventArgs> KeyChanged;

        private void WatcherOnKeyChanged(object sender, EventArgs eventArgs)
        {
            // Stopping before starting resets the countdown, so every new change pushes the event
            // back by the whole interval.
            this.delayedChangeEventTimer.Stop();
            this.delayedChangeEventTimer.Start(this.watcherInterval);
        }

        private void DelayedChangeEventTimerOnElapsed(object sender, EventArgs elapsedEventArgs)
        {
            // Subscribers receive null event args, so only the sender identifies the change.
            this.KeyChanged.SafeInvoke(this, null);
        }

        public void Start()
        {
            // Stopping first means a repeated Start does not leave the watcher running twice.
            this.Stop();
            this.registryKeyWatcher.Start();
        }

        /// <summary>
        /// Only the watcher is stopped. A countdown already running on the timer is left to elapse.
        /// </summary>
        public void Stop()
        {
            this.registryKeyWatcher.Stop();
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.registryKeyWatcher.Stop();
                this.registryKeyWatcher.Dispose();
                this.delayedChangeEventTimer?.Dispose();
            }
        }
    }
}
