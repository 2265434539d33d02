/*
 * Debounces registry change notifications: each KeyDataChanged from the watcher restarts a
 * one-shot timer, and KeyChanged is raised only once the watch interval passes with no further
 * change. Start and Stop drive only the watcher, so a timer that is already running keeps going
 * after Stop.
 */
namespace Dalrotia.OE.ServiceHost
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using Dalrotia.OE.WinCore;
    using Dalrotia.OE.WinCore.Utility;

    public class DelayedRegistryMonitor : IMonitor, IDisposable
    {
        private readonly IRegistryValueWatcher registryValueWatcher;
        private readonly OneShotTimer delayedChangeEventTimer;
        private readonly TimeSpan watcherInterval;
        public event EventHandler<EventArgs> KeyChanged;

        public DelayedRegistryMonitor(IRegistryValueWatcher registryValueWatcher, TimeSpan watchInterval)
        {
            this.registryValueWatcher = registryValueWatcher;
            this.registryValueWatcher.KeyDataChanged += this.WatcherOnKeyDataChanged;
            this.watcherInterval = watchInterval;
            this.delayedChangeEventTimer = new OneShotTimer();
            this.delayedChangeEventTimer.Elapsed += this.DelayedChangeEventTimerOnElapsed;
        }

        /// <summary>
        /// Restarting the timer instead of letting it run collapses a burst of changes into one
        /// event. With a 2 s interval, changes at 0 s and 1 s produce a single KeyChanged at about
        /// 3 s.
        /// </summary>
        private void WatcherOnKeyDataChanged(object sender, EventArgs eventArgs)
        {
            if (this.delayedChangeEventTimer.IsRunning)
            {
                this.delayedChangeEventTimer.Stop();
            }

            this.delayedChangeEventTimer.Start(this.watcherInterval);
        }

        private void DelayedChangeEventTimerOnElapsed(object sender, EventArgs elapsedEventArgs)
        {
            // Raised with null event args, so handlers must not dereference them.
            EventHandlerExtensions.SafeInvoke(this.KeyChanged, this, null);
        }

        public void Start()
        {
            // Stopping first lets Start be called repeatedly without starting the watcher twice.
            this.Stop();
            this.registryValueWatcher.Start();
        }

        public void Stop()
        {
            this.registryValueWatcher.Stop();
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
                this.registryValueWatcher.Stop();
                this.registryValueWatcher.Dispose();

                if (this.delayedChangeEventTimer != null)
                {
                    this.delayedChangeEventTimer.Dispose();
                }
            }
        }
    }
}
