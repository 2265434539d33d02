using System;
using System.Collections;
using System.Collections.Generic;

namespace Dalrotia.Common.Mixpanel.Processing
{
    /// <summary>
    /// An interface for a synchronized queue.
    /// </summary>
    interface ISynchronizedQueue<T> : ICollection, IEnumerable, IEnumerable<T>, ICloneable
    {
        #region Methods

        /// <summary>
        /// Adds the specified item to the queue in a thread safe manner.
        /// </summary>
        /// <param name="item">The item.</param>
        void Enqueue(T item);

        /// <summary>
        /// Adds the specified sequence to the queue in a thread safe manner.
        /// </summary>
        /// <param name="items">The items.</param>
        void Enqueue(IEnumerable<T> items);

        /// <summary>
        /// Tries to retrieve and remove an item from the queue in a thread safe manner.
        /// </summary>
        /// <param name="result">The result.</param>
        bool TryDequeue(out T result);

        /// <summary>
        /// Tries to retrieve and remove up to "nItems" from the queue in a thread safe manner.
        /// </summary>
        /// <param name="nItems">The number of items.</param>
        /// <returns>Dequeued items.</returns>
        IEnumerable<T> DequeueMany(uint nItems);

        /// <summary>
        /// Clears the queue in a thread safe manner.
        /// </summary>
        void Clear();

        #endregion
    }
}
