using System;
using System.Collections.Generic;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.WinCore
{
    /// <summary>
    /// The event aggregator has the task of combining received events and sending them out in a cyclic pattern with a certain interval.
    /// </summary>
    /// <typeparam name="T">The event type</typeparam>
    public interface IEventAggregator<T> : IDisposable
    {
        /// <summary>
        /// Event which will be triggered on the interval.
        /// </summary>
        event EventHandler<EventArgs<IEnumerable<T>>> Event;

        /// <summary>
        /// Property to find out whether there are pending events in the queue.
        /// </summary>
        bool HasPendingEvents { get; }

        /// <summary>
        /// Aggregates new events.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event</param>
        void AggregateEvent(object sender, T e);

        /// <summary>
        /// Stops the event process.
        /// </summary>
        void Stop();
    }
}
