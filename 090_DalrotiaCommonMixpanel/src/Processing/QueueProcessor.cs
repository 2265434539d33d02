/*
 * Provides a queue that hands items to a batch or single-item handler on a pool thread, plus a
 * factory that builds one for queued events using the batch size from the client options. Enqueue
 * adds items under the queue lock and starts a drain worker only when none is running. The worker
 * keeps taking items until the queue is empty or disposed, then clears the running flag under the
 * same lock. Because the flag checks and queue changes share one lock, an item added while a
 * worker is finishing is either picked up by that worker or starts a new one.
 */
using System.Collections.Generic;
using System.Linq;
using Dalrotia.Common.Mixpanel.Helper;

namespace Dalrotia.Common.Mixpanel.Processing
{
    interface IBatchItemProcessor<T>
    {
        void Process(IList<T> items);
    }

    internal sealed class QueueProcessorFactory : IQueueProcessorFactory
    {
        private readonly IMixpanelClientOptionsFactory _optionsFactory;
        private readonly IThread _thread;

        public QueueProcessorFactory(IMixpanelClientOptionsFactory optionsFactory, IThread thread)
        {
            _optionsFactory = optionsFactory;
            _thread = thread;
        }

        public IQueueProcessor<QueuedEventData> Create(IBatchItemProcessor<QueuedEventData> batchItemProcessor, ISingleItemProcessor<QueuedEventData> singleItemProcessor)
        {
            // The options are read once, at creation, so later option changes do not alter this
            // queue's batch size.
            return new QueueProcessor<QueuedEventData>(batchItemProcessor, singleItemProcessor, _optionsFactory.Create().MaxBatchItems, _thread);
        }
    }

    /// <summary>
    /// One pool worker at a time drains the queue, in batches of at most maxBatchItems when a
    /// batch processor is given, else item by item.
    /// </summary>
    internal sealed class QueueProcessor<T> : IQueueProcessor<T>
    {
        private readonly Queue<T> _queue = new Queue<T>();
        private readonly IBatchItemProcessor<T> _batchItemProcessor;
        private readonly ISingleItemProcessor<T> _singleItemProcessor;
        private readonly uint _maxBatchItems;
        private readonly IThread _thread;
        /// <summary>
        /// True from the Enqueue that starts a worker until that worker finds the queue empty or
        /// disposed.
        /// </summary>
        private bool _running;
        private bool _disposed;

        public QueueProcessor(IBatchItemProcessor<T> batchItemProcessor, ISingleItemProcessor<T> singleItemProcessor, uint maxBatchItems, IThread thread)
        {
            _batchItemProcessor = batchItemProcessor;
            _singleItemProcessor = singleItemProcessor;
            _maxBatchItems = maxBatchItems;
            _thread = thread;
        }

        public void Enqueue(T item) => Enqueue(new[] { item });

        public void Enqueue(IEnumerable<T> items)
        {
            lock (_queue)
            {
                // After Dispose, new items are dropped without notice.
                if (_disposed) return;
                foreach (var item in items) _queue.Enqueue(item);
                // A running worker will reach the new items, so no second worker starts.
                if (_running) return;
                _running = true;
            }
            // The worker is started outside the lock, so the lock is not held across the pool
            // call.
            _thread.StartOnThreadPool(Drain);
        }

        private void Drain()
        {
            while (true)
            {
                List<T> batch;
                lock (_queue)
                {
                    if (_queue.Count == 0 || _disposed)
                    {
                        _running = false;
                        return;
                    }
                    // In batch mode, 120 queued items with maxBatchItems of 50 are taken as
                    // batches of 50, 50 and 20; in single mode one item is taken at a time.
                    var count = _batchItemProcessor == null ? 1 : (int)System.Math.Min(_maxBatchItems, (uint)_queue.Count);
                    batch = Enumerable.Range(0, count).Select(_ => _queue.Dequeue()).ToList();
                }

                // The handler runs outside the lock, so Enqueue calls can proceed while a batch is
                // being processed.
                if (_batchItemProcessor != null) _batchItemProcessor.Process(batch);
                else _singleItemProcessor?.Process(batch[0]);
            }
        }

        public void Dispose()
        {
            lock (_queue)
            {
                _disposed = true;
                // Clearing drops unprocessed items. A worker in the middle of a batch finishes
                // that batch and then stops at its next check.
                _queue.Clear();
            }
        }
    }
}
