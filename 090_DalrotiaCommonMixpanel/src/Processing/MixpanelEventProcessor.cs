/*
 * Accepts new events and resends stored ones through a queue processor that hands batches back to
 * Process. Every queued item and every background storage scan adds to one shared pending counter.
 * Done lowers that counter and raises ProcessingCompleted when it reaches zero, which happens once
 * every scan and batch that was started has finished. Process fills in server-adjusted times,
 * sends the batch and feeds the reply's time back to the server time provider. Depending on the
 * reply it then keeps, deletes or reports the events. Stored records must pass the sampling count
 * before they are queued, and a record whose count is refused is deleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Dalrotia.Common.Mixpanel.Extensions;
using Dalrotia.Common.Mixpanel.Helper;
using Dalrotia.Common.Mixpanel.Logging;
using Dalrotia.Common.Mixpanel.Mixpanel.NET.Events;
using Dalrotia.Common.Mixpanel.Storage;

namespace Dalrotia.Common.Mixpanel.Processing
{
    /// <summary>
    /// Queues new and stored events and sends them in batches. Sent events leave the storage; events
    /// that could not be sent are kept on disk for a later resend; events Mixpanel refuses are
    /// dropped and reported as "Mixpanel error" events. Stored events count against the daily cap
    /// when they are resent.
    /// </summary>
    internal sealed class MixpanelEventProcessor : IMixpanelEventProcessor, IBatchItemProcessor<QueuedEventData>
    {
        private readonly IPersistentStorage<MixpanelEvent> _storage;
        private readonly ISamplingStrategy _samplingStrategy;
        private readonly IQueueProcessor<QueuedEventData> _queue;
        private readonly IMixpanelEventSender _sender;
        private readonly IServerTimeProvider _serverTimeProvider;
        private readonly IThread _thread;
        private readonly ILogger _logger;
        /// <summary>
        /// Counts outstanding scans plus queued items. It is changed only through Interlocked,
        /// because pool threads and the queue worker update it at the same time.
        /// </summary>
        private int _pending;

        public MixpanelEventProcessor(IPersistentStorage<MixpanelEvent> storage, ISamplingStrategy samplingStrategy, IQueueProcessorFactory queueProcessorFactory,
            IMixpanelEventSender sender, IServerTimeProvider serverTimeProvider, IThread thread, ILogger logger)
        {
            _storage = storage;
            _samplingStrategy = samplingStrategy;
            _sender = sender;
            _serverTimeProvider = serverTimeProvider;
            _thread = thread;
            _logger = logger;
            // The processor registers itself as the batch handler and passes no single-item
            // handler, so the queue always delivers lists to Process.
            _queue = queueProcessorFactory.Create(this, null);
        }

        public event EventHandler ProcessingCompleted;

        /// <summary>
        /// New events skip CountStored and have no storage record, so a failed send stores them
        /// through Keep.
        /// </summary>
        public void ProcessAsync(MixpanelEvent @event) => Enqueue(new[] { new QueuedEventData(@event) });

        public void ProcessUntrackedAsync(IDictionary<string, object> additionalProperties)
        {
            // The scan counts as one pending unit until it has queued its records, so
            // ProcessingCompleted cannot fire between the start of the scan and the enqueue. For
            // example, with 3 records passing CountStored, _pending goes from 0 to 1, then to 4
            // after Enqueue, then to 3 after Done(1), and reaches 0 as the batches finish.
            Interlocked.Increment(ref _pending);
            _thread.StartOnThreadPool(() =>
            {
                try
                {
                    // ToList runs CountStored on every record before anything is queued. Refused
                    // records are therefore deleted now, and the count passed to Enqueue is exact.
                    Enqueue(_storage.EnumerateRecords().Where(CountStored).Select(r => new QueuedEventData(r, additionalProperties)).ToList());
                }
                finally
                {
                    Done(1);
                }
            });
        }

        public void ProcessUntrackedAsync(string file, IDictionary<string, object> additionalProperties)
        {
            Interlocked.Increment(ref _pending);
            _thread.StartOnThreadPool(() =>
            {
                try
                {
                    // If the record fails to load or its count is refused, nothing is queued, but
                    // Done still runs from the finally block.
                    if (_storage.TryLoadRecord(file, out var record) && CountStored(record))
                    {
                        Enqueue(new[] { new QueuedEventData(record, additionalProperties) });
                    }
                }
                finally
                {
                    Done(1);
                }
            });
        }

        public void Process(IList<QueuedEventData> items)
        {
            try
            {
                // Only events whose time kind needs adjustment and that have no adjusted time yet
                // get one. The provider may return null, which leaves the field unset.
                foreach (var e in items.Select(i => i.MixpanelEvent).Where(e => e.AdjustedTimeType.NeedsAdjustment() && e.AdjustedTime == null))
                {
                    e.AdjustedTime = _serverTimeProvider.TryGetAdjustedDateTime(e.ClientTime);
                }

                // The sender returns null when tracking is disabled.
                var response = _sender.Send(items.Select(i => i.MixpanelEvent).ToArray());
                if (response != null)
                {
                    // Every reply updates the clock offset, including error replies.
                    _serverTimeProvider.AdjustOffset(response.RequestTime, response.Headers);
                }

                // A null reply (tracking off) or a recoverable error left after the sender's
                // retries puts the events back on disk, and nothing is deleted.
                if (response == null || response.IsRecoverableError())
                {
                    foreach (var item in items) Keep(item);
                    return;
                }

                if (response.IsUnrecoverableError())
                {
                    _logger.Error($"Mixpanel refused {items.Count} event(s): {response.StatusCode} {response.Content}");
                    // The refused events are replaced by error events, and the result of this
                    // second send is ignored. The originals are still deleted below.
                    _sender.Send(items.Select(i => i.MixpanelEvent.ToErrorEvent()).ToArray());
                }

                // Reached on success and on refusal alike. Only events that came from storage have
                // a record to delete.
                foreach (var item in items) item.StoredMixpanelEvent?.Delete();
            }
            catch (Exception error)
            {
                // An exception skips the delete step, so stored records stay on disk for another
                // resend.
                _logger.Error(error, "Failed to process Mixpanel events");
            }
            finally
            {
                // Records are always released and the whole batch is counted as done, even after
                // an exception, so _pending can return to zero.
                foreach (var item in items) item.StoredMixpanelEvent?.Dispose();
                Done(items.Count);
            }
        }

        public void Dispose() => _queue.Dispose();

        private bool CountStored(IPersistentStorageRecord<MixpanelEvent> record)
        {
            // Counts the event by its name and the date of its client time. A refused count
            // deletes the record so it is never resent.
            if (_samplingStrategy.TryIncreaseEventCounter(record.Item.Name, record.Item.ClientTime.Date))
            {
                return true;
            }

            record.Delete();
            return false;
        }

        private void Enqueue(IList<QueuedEventData> items)
        {
            // An empty list neither changes _pending nor wakes the queue.
            if (items.Count == 0) return;
            // The counter is raised before queueing, so a fast worker calling Done cannot push it
            // to zero too early.
            Interlocked.Add(ref _pending, items.Count);
            _queue.Enqueue(items);
        }

        private void Keep(QueuedEventData item)
        {
            if (item.StoredMixpanelEvent != null)
            {
                // A stored record is saved back in place, and a failed save is ignored.
                item.StoredMixpanelEvent.TrySave(out _);
                return;
            }

            // A new event gets a fresh storage record, which is released at once while the event
            // stays stored for a later resend.
            if (_storage.TryAdd(item.MixpanelEvent, out var record))
            {
                record.Dispose();
            }
        }

        private void Done(int count)
        {
            // Interlocked.Add returns the new value, so exactly one caller sees zero and raises
            // the event.
            if (Interlocked.Add(ref _pending, -count) == 0)
            {
                ProcessingCompleted?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
