/*
 * Tracks a single uninstall feedback outcome, which moves exactly once from Shown to either Sent
 * or Skipped. Send and Skip each try an atomic compare-and-swap on the state field, and only the
 * winner does its work. Send reports the reason and comments to the event tracker and records the
 * send type and time. Both successful paths signal a manual-reset event that WaitForCompletion
 * blocks on. Dispose forces Skipped if nothing has happened yet, then releases the event.
 */
using System;
using System.Threading;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Tracking;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.ViewModels.Uninstallation
{
    [ExportEx(typeof(IFeedback))]
    internal class Feedback : BindableBase, IFeedback
    {
        private readonly IEventTracker _eventTracker;
        private readonly IReasonFactory _reasonFactory;
        /// <summary>
        /// Starts unsignaled and, once set by Send or Skip, stays set, so every later wait returns
        /// true at once.
        /// </summary>
        private readonly ManualResetEvent _finishedEvent = new ManualResetEvent(false);
        private readonly IClock _clock;

        private Reason _reason;
        private string _comments;
        /// <summary>
        /// Holds a FeedbackState as an int so Interlocked can swap it. The default 0 is Shown, the
        /// first enum member.
        /// </summary>
        private int _state;

        public Feedback(IEventTracker eventTracker, IReasonFactory reasonFactory, IClock clock)
        {
            _eventTracker = eventTracker;
            _reasonFactory = reasonFactory;
            _clock = clock;
        }

        public Reason Reason
        {
            get => _reason;
            set => SetProperty(ref _reason, value);
        }

        public string Comments
        {
            get => _comments;
            set => SetProperty(ref _comments, value);
        }

        public DateTime? SentDate { get; private set; }

        public FeedbackType? SentType { get; private set; }

        public FeedbackState State => (FeedbackState) _state;

        public bool Send(FeedbackType feedbackType)
        {
            if (!TransitionTo(FeedbackState.Sent))
            {
                return false;
            }

            // If the form left no reason selected, the factory's default reason, the last entry,
            // is reported.
            Reason reasonSafe = Reason ?? _reasonFactory.DefaultReason;
            // Comments are reported only for FeedbackType.Complete. Any other type sends an empty
            // string.
            var feedbackCommentsSafe =
                feedbackType == FeedbackType.Complete ? Comments : null;

            _eventTracker.UninstallFeedback(reasonSafe.Id ?? string.Empty, reasonSafe.Index,
              feedbackCommentsSafe ?? string.Empty);

            SentType = feedbackType;
            SentDate = _clock.Now;

            // Set after SentType and SentDate are assigned, so a woken waiter already finds them
            // filled in.
            _finishedEvent.Set();

            return true;
        }

        public bool Skip()
        {
            if (!TransitionTo(FeedbackState.Skipped))
            {
                return false;
            }

            _finishedEvent.Set();

            return true;
        }

        public bool WaitForCompletion(TimeSpan timeout)
        {
            return _finishedEvent.WaitOne(timeout);
        }

        public void Dispose()
        {
            // This only changes anything while the feedback is still Shown. After Send or Skip the
            // false result is ignored.
            TransitionTo(FeedbackState.Skipped);

            _finishedEvent?.Dispose();
        }

        private bool TransitionTo(FeedbackState state)
        {
            // This succeeds only if the current value is Shown. For example, after Send stores
            // Sent, a later Skip compares Sent with Shown, fails, and returns false.
            bool hasTransitioned = Interlocked.CompareExchange(ref _state, (int) state, (int) FeedbackState.Shown) ==
                                   (int) FeedbackState.Shown;

            if (hasTransitioned)
            {
                RaisePropertyChanged(nameof(State));
            }

            return hasTransitioned;
        }
    }
}
