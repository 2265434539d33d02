using System;
using System.Collections.Generic;

namespace Dalrotia.Common.Mixpanel.Processing
{
    /// <summary>
    /// Creator of queue processor instances.
    /// </summary>
    interface IQueueProcessorFactory
    {
        /// <summary>
        /// Creates a new instance of a queue processor.
        /// </summary>
        /// <param name="batchItemProcessor">An instance of batch item processor. Can be null.</param>
        /// <param name="singleItemProcessor">An instance of single item processor. Can be null.</param>
        /// <returns>Instance of true queue processor.</returns>
        IQueueProcessor<QueuedEventData> Create(IBatchItemProcessor<QueuedEventData> batchItemProcessor,
            ISingleItemProcessor<QueuedEventData> singleItemProcessor);
    }

    /// <summary>
    /// A queue with asynchronous item (T) processing.
    /// </summary>
    interface IQueueProcessor<T> : IDisposable
    {
        /// <summary>
        /// Asynchronously enqueues the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        void Enqueue(T item);

        /// <summary>
        /// Asynchronously enqueues the specified items.
        /// </summary>
        /// <param name="items">The items.</param>
        void Enqueue(IEnumerable<T> items);
    }
}
