/*
 * Forwards antivirus events from the reader to the sender, holding them in an in-memory queue
 * until the backend is connected. Start subscribes to new-event and connection-state
 * notifications, and Stop unsubscribes from them. Until a catch-up read has returned events, each
 * new event is held aside and starts a read of all events above the persisted last-sent id; after
 * that, new events are published directly. Publishing filters the events, enqueues them and, when
 * connected, sends the whole queue; a successful send dequeues the batch and persists its highest
 * id. Two interlocked flags allow one catch-up read and one send at a time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using Dalrotia.OE.AvConnector.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.AvConnector
{
    [Export(typeof(IServiceModule))]
    [Export(typeof(IEventPublisher))]
    public class EventPublisher : IServiceModule, IEventPublisher
    {
        private readonly IBackendConnectionStateProvider backendConnectionStateProvider;
        private readonly Dalrotia.OE.WinCore.Lazy<ILogger> logger = new Dalrotia.OE.WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);
        private readonly IDataStorage dataStorage;
        private readonly IEventSender eventSender;
        private readonly IEventReader eventReader;
        /// <summary>
        /// Events awaiting a successful send, locked on itself; it keeps growing while the backend
        /// is disconnected.
        /// </summary>
        private readonly Queue<WinAvEvent> eventsQueue = new Queue<WinAvEvent>();
        /// <summary>
        /// New events received while catch-up mode is active; also guards the end of a catch-up read.
        /// </summary>
        private readonly List<WinAvEvent> eventsDuringCatchUp = new List<WinAvEvent>();
        /// <summary>
        /// -1 means not yet loaded; the getter then reads the stored value once.
        /// </summary>
        private long lastSentEventId = -1;
        /// <summary>
        /// 0 when free and 1 when a send is in flight, switched only through Interlocked.
        /// </summary>
        private int sendingEventsInProgress;
        /// <summary>
        /// 0 when free and 1 when a catch-up read is in flight.
        /// </summary>
        private int processExistingEventsInProgress;

        public long LastSentEventId
        {
            get
            {
                if (lastSentEventId == -1)
                {
                    // When the property is absent or not a number, TryParse leaves 0, so catch-up
                    // reads ask for ids above 0.
                    long.TryParse(dataStorage.GetApplicationProperty("LastAvEventId"), out lastSentEventId);
                }
                return lastSentEventId;
            }
            private set
            {
                lastSentEventId = value;
                // Persisted, so a restart resumes reading after the same id.
                dataStorage.SetApplicationProperty("LastAvEventId", value.ToString());
            }
        }

        /// <summary>
        /// Set only when a catch-up read returns events; while it is null, each new event triggers
        /// a catch-up instead of being sent on its own.
        /// </summary>
        private WinAvEvent LastProcessedEvent { get; set; }

        [ImportingConstructor]
        public EventPublisher(IBackendConnectionStateProvider backendConnectionStateProvider, IDataStorage dataStorage, IEventSender eventSender, IEventReader eventReader)
        {
            this.backendConnectionStateProvider = backendConnectionStateProvider;
            this.dataStorage = dataStorage;
            this.eventSender = eventSender;
            this.eventReader = eventReader;
        }

        public string Name => nameof(EventPublisher);

        public bool Start()
        {
            eventReader.EventCreated += OnAvEventCreated;
            backendConnectionStateProvider.ConnectionStateChanged += OnConnectionStateChanged;
            return true;
        }

        public bool Stop()
        {
            eventReader.EventCreated -= OnAvEventCreated;
            backendConnectionStateProvider.ConnectionStateChanged -= OnConnectionStateChanged;
            return true;
        }

        public void OnSessionChange(int sessionId, SessionChangeReason reason)
        {
        }

        /// <summary>
        /// Returns at once when a catch-up is already running; events held meanwhile are merged
        /// when that read completes.
        /// </summary>
        public void PublishExistingEventsAsync()
        {
            if (!GrabProcessExistingEventsMutex())
            {
                return;
            }
            try
            {
                eventReader.ReadAsync(LastSentEventId, events =>
                {
                    var readAgain = false;
                    try
                    {
                        lock (eventsDuringCatchUp)
                        {
                            if (events.Any())
                            {
                                PublishEvents(events);
                                LastProcessedEvent = events.Last();
                                var lastReadId = events.Max(e => e.EventId);
                                // Held events not returned by the read are published too, for
                                // example read ids 5, 6, 7 and held ids 7, 8 publish only 8 from
                                // the held list.
                                PublishEvents(eventsDuringCatchUp.Where(e => e.EventId > lastReadId).ToList());
                            }
                            // A second read is needed only when nothing has been read yet and
                            // events arrived meanwhile, such as after a timed-out read, which
                            // reports an empty list.
                            readAgain = LastProcessedEvent == null && eventsDuringCatchUp.Count > 0;
                            // Held events are dropped even when reading again; their ids are above
                            // the last sent one, so the next read returns them.
                            eventsDuringCatchUp.Clear();
                            // Freed under the lock, so a new event that waits for this lock finds
                            // the flag free and can start its own read.
                            FreeProcessExistingEventsMutex();
                        }
                    }
                    catch (Exception exc)
                    {
                        // Freed here only on an error: the flag is already freed under the lock,
                        // and a second free could release a catch-up started since then.
                        FreeProcessExistingEventsMutex();
                        logger.Value.Error(exc, "An error occured while publishing events.");
                    }
                    if (readAgain)
                    {
                        // Called after the flag is freed, so this call can take it.
                        PublishExistingEventsAsync();
                    }
                });
            }
            catch (Exception exc)
            {
                // ReadAsync threw, so its callback may not run to free the flag.
                FreeProcessExistingEventsMutex();
                logger.Value.Error(exc, "An error occured while processing existing events.");
            }
        }

        private void OnAvEventCreated(object sender, EventArgs<WinAvEvent> winAvEventArgs)
        {
            // Events skipped here stay readable: any later catch-up read asks for ids above the
            // last sent one.
            if (IsPublishingEnabled())
            {
                ProcessNewEvent(winAvEventArgs.Value);
            }
        }

        private void OnConnectionStateChanged(object sender, StatusChangedEventArgs<ConnectionState> statusChangedEventArgs)
        {
            if (statusChangedEventArgs.NewStatus == ConnectionState.Connected && IsPublishingEnabled())
            {
                // Sends whatever was queued while disconnected.
                SendEventsFromQueue();
            }
        }

        private void ProcessNewEvent(WinAvEvent avEvent)
        {
            // The event just received is not queued here; it is kept aside and is expected to come
            // back from a catch-up read because its id is above the last sent one.
            lock (eventsDuringCatchUp)
            {
                // Checked under the same lock as the catch-up callback, so an event arriving
                // during that callback waits and then sees LastProcessedEvent set.
                if (LastProcessedEvent == null)
                {
                    eventsDuringCatchUp.Add(avEvent);
                    PublishExistingEventsAsync();
                    return;
                }
            }
            PublishEvents(new List<WinAvEvent> { avEvent });
        }

        private void PublishEvents(List<WinAvEvent> avEvents)
        {
            // When not connected, the events stay queued until the connection-state handler sends
            // them.
            QueueEvents(ExtractRelevantEvents(avEvents));
            if (backendConnectionStateProvider.ConnectionState == ConnectionState.Connected)
            {
                SendEventsFromQueue();
            }
        }
        
        private List<WinAvEvent> ExtractRelevantEvents(IEnumerable<WinAvEvent> serviceEvents)
        {
            // Keeps events with TypeId above 1 or ModuleId 4: TypeId 1 with ModuleId 4 is kept,
            // TypeId 1 with ModuleId 2 is dropped, TypeId 3 is kept for any module.
            return serviceEvents.Where(e => e.TypeId > 1 || e.ModuleId == 4).ToList();
        }

        private void SendEventsFromQueue()
        {
            // When a send is in flight, events queued now wait for the next publish or reconnect.
            if (!GrabSendingMutex())
            {
                return;
            }
            try
            {
                // A snapshot of the whole queue is sent as one batch.
                var events = GetEventsFromQueue();
                if (events.Length == 0)
                {
                    FreeSendingMutex();
                    return;
                }
                eventSender.SendAsync(events, succeeded =>
                {
                    try
                    {
                        if (succeeded)
                        {
                            // On failure or timeout nothing is removed, so the batch is resent
                            // together with later events.
                            RemoveFromQueue(events);
                            // The highest id of the batch is stored, for example 9 for ids 5, 6,
                            // 9.
                            LastSentEventId = events.Max(e => e.EventId);
                        }
                    }
                    catch (Exception exc)
                    {
                        logger.Value.Error(exc, "An error occurred while removing events from queue.");
                    }
                    finally
                    {
                        // Freed whatever the result, so the next trigger can send again.
                        FreeSendingMutex();
                    }
                });
            }
            catch (Exception exc)
            {
                // SendAsync threw, so its callback may not run to free the flag.
                FreeSendingMutex();
                logger.Value.Error(exc, "An error occured while sending events.");
            }
        }

        private bool GrabProcessExistingEventsMutex()
        {
            // True only for the caller that changes the flag from 0 to 1.
            return (Interlocked.CompareExchange(ref processExistingEventsInProgress, 1, 0) == 0);
        }

        private void FreeProcessExistingEventsMutex()
        {
            Interlocked.CompareExchange(ref processExistingEventsInProgress, 0, 1);
        }

        private bool GrabSendingMutex()
        {
            return (Interlocked.CompareExchange(ref sendingEventsInProgress, 1, 0) == 0);
        }

        private void FreeSendingMutex()
        {
            Interlocked.CompareExchange(ref sendingEventsInProgress, 0, 1);
        }

        private void QueueEvents(List<WinAvEvent> avEvents)
        {
            lock (eventsQueue)
            {
                avEvents.ForEach(e =>{ eventsQueue.Enqueue(e);});
            }
        }

        private WinAvEvent[] GetEventsFromQueue()
        {
            lock (eventsQueue)
            {
                return eventsQueue.ToArray();
            }
        }

        private void RemoveFromQueue(WinAvEvent[] events)
        {
            lock (eventsQueue)
            {
                // Removes from the front while the head is in the sent batch, by WinAvEvent
                // equality; with queue A, B, C sent and D queued afterwards, A, B, C go and D
                // stays.
                while (eventsQueue.Count > 0 && events.Contains(eventsQueue.Peek()))
                {
                    eventsQueue.Dequeue();
                }
            }
        }

        private bool IsPublishingEnabled()
        {
            // Publishing depends on the connection provider reporting that the user can
            // authenticate.
            return backendConnectionStateProvider.CanUserAuthenticate;
        }
    }
}
