/*
 * Holds the lifetime and enable switch shared by the trackers. It relays the processor's
 * ProcessingCompleted as TrackingCompleted on a thread-pool thread, with the tracker as sender.
 * Dispose runs its cleanup once, and later public calls then throw ObjectDisposedException.
 */
using System;
using System.Threading;
using Dalrotia.Common.Mixpanel.Helper;
using Dalrotia.Common.Mixpanel.Processing;

namespace Dalrotia.Common.Mixpanel
{
    abstract class MixpanelEventTrackerBase
    {
        readonly IMixpanelEventSender _mixpanelEventSender;
        readonly IServerTimeProvider _serverTimeProvider;
        readonly IThread _thread;

        /// <summary>
        /// The flag is 0 while the tracker is alive and 1 after Dispose. It is an int so
        /// Interlocked.Exchange can set it atomically.
        /// </summary>
        int _isDisposed;

        protected MixpanelEventTrackerBase(IMixpanelEventSender mixpanelEventSender, IMixpanelEventProcessor mixpanelEventProcessor, IServerTimeProvider serverTimeProvider, IThread thread)
        {
            _thread = thread;
            _serverTimeProvider = serverTimeProvider;

            _mixpanelEventSender = mixpanelEventSender;
            MixpanelEventProcessor = mixpanelEventProcessor;
            MixpanelEventProcessor.ProcessingCompleted += OnEventProcessorProcessingCompleted;
        }

        protected IMixpanelEventProcessor MixpanelEventProcessor { get; private set; }

        public event EventHandler TrackingCompleted;

        public bool EventTrackerEnabled
        {
            get { return _mixpanelEventSender.EventTrackerEnabled; }

            set
            {
                ThrowIfDisposed();
                _mixpanelEventSender.EventTrackerEnabled = value;

                if (value)
                {
                    // Every assignment of true starts another server-time initialization in the
                    // background. Assigning false only updates the sender.
                    _thread.StartOnThreadPool(_serverTimeProvider.Initialize);
                }
            }
        }

        public void Dispose()
        {
            // Only the first caller, even across threads, reads back 0 and runs the cleanup; every
            // later call returns at once.
            if (Interlocked.Exchange(ref _isDisposed, 1) == 1)
            {
                return;
            }

            MixpanelEventProcessor.ProcessingCompleted -= OnEventProcessorProcessingCompleted;
            MixpanelEventProcessor.Dispose();
            // This runs after the processor has been unsubscribed and disposed.
            OnDispose();
        }

        protected virtual void OnDispose()
        {
        }

        protected void ThrowIfDisposed()
        {
            if (_isDisposed == 1)
            {
                throw new ObjectDisposedException(@"MixpanelEventTracker");
            }
        }

        void OnEventProcessorProcessingCompleted(object sender, EventArgs e)
        {
            // The delegate is read into a local so the null check and the invocation use the same
            // value.
            var nextHandler = TrackingCompleted;
            if (nextHandler != null)
            {
                _thread.StartOnThreadPool(() => nextHandler(this, EventArgs.Empty));
            }
        }
    }
}
