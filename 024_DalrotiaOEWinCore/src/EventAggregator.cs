namespace Dalrotia.OE.WinCore
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Interface;

    /// <summary>
    /// Collects items of type T and, one update interval after the first item of a batch, raises
    /// Event once with the batch passed through a selection function.
    /// </summary>
    public class EventAggregator<T> : IEventAggregator<T>
    {
        private const int DefaultAggregationDelaySeconds = 1;
        private readonly List<T> events = new List<T>();
        private readonly object eventsLock = new object();
        private readonly IOneShotTimer oneShotTimer;
        private readonly TimeSpan updateInterval;
        private readonly Func<IEnumerable<T>, IEnumerable<T>> selectFunc;
        private bool disposed;

        public EventAggregator()
            : this(new OneShotTimer(), TimeSpan.FromSeconds(DefaultAggregationDelaySeconds), null)
        {
        }

        public EventAggregator(
            IOneShotTimer oneShotTimer,
            TimeSpan updateInterval,
            Func<IEnumerable<T>, IEnumerable<T>> selectFunc)
        {
            this.oneShotTimer = oneShotTimer;
            this.updateInterval = updateInterval;
            // Without a selection function only the last item of a batch is passed on, so a burst
            // of events collapses to one.
            this.selectFunc = selectFunc ?? this.SelectDefault;

            this.oneShotTimer.Elapsed += this.OnTimerElapsed;
        }

        public event EventHandler<EventArgs<IEnumerable<T>>> Event;

        /// <summary>
        ///     Gets a value indicating whether new events arrived and no <see cref="Event"/> was yet raised since then.
        /// </summary>
        public bool HasPendingEvents => this.events.Count > 0 && this.oneShotTimer.IsRunning;

        /// <summary>
        ///     Acts as an event handler, gets triggered in case of new events.
        /// </summary>
        /// <remarks>
        ///     Signature is conform to a generic <see cref="EventHandler{T}"/> delegate.
        ///     On timer elapsed, the composed event <see cref="Event"/> is raised, containing a collection of
        ///     <typeparamref name="T"/> items that arrived during the aggregation time span.
        /// </remarks>
        /// <param name="sender">
        ///     Represents the sender.
        /// </param>
        /// <param name="e">
        ///     Represents the associated data for the event.
        /// </param>
        public void AggregateEvent(object sender, T e)
        {
            lock (this.eventsLock)
            {
                this.events.Add(e);
            }

            // The timer is only started by the first item of a batch; later items join that batch
            // and do not push the deadline back.
            if (!this.oneShotTimer.IsRunning)
            {
                this.oneShotTimer.Start(this.updateInterval);
            }
        }

        public void Stop()
        {
            this.oneShotTimer?.Stop();
        }

        private void OnTimerElapsed(object sender, EventArgs args)
        {
            IEnumerable<T> eventsCollection;

            lock (this.eventsLock)
            {
                // ToList copies the selection before Clear runs, so handlers never see a list that
                // is later emptied or added to.
                eventsCollection = this.selectFunc(this.events).ToList();

                this.events.Clear();
            }

            // Event is raised outside the lock, so handlers can call AggregateEvent again without
            // deadlocking.
            this.Event?.Invoke(this, new EventArgs<IEnumerable<T>>(eventsCollection));
        }

        private IEnumerable<T> SelectDefault(IEnumerable<T> eventsList)
        {
            var result = new List<T>();

            // For value types LastOrDefault of an empty list is the default value, which is not
            // null, so a default item is forwarded even for an empty batch.
            var last = eventsList.LastOrDefault();
            if (last != null)
            {
                result.Add(last);
            }

            return result;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (this.disposed)
            {
                return;
            }

            if (disposing)
            {
                this.oneShotTimer?.Dispose();
            }

            this.disposed = true;
        }
    }
}
