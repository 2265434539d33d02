/*
 * One-shot countdown that raises Elapsed once after a set interval, and pauses while the main
 * window is moved or a cancel dialog is open. A Stopwatch tracks how much of the interval has
 * passed. Messages from the messaging service disable the inner System.Timers.Timer and later
 * re-arm it with the remaining time, but never with less than the delay after a user action. Start
 * must run first, because the move and dialog-shown handlers act only while the stopwatch is
 * running.
 */
#region using Directives

using Dalrotia.Spotlight.Bootstrapper.Services.Messaging;

using System;
using System.Diagnostics;
using System.Timers;

#endregion

namespace Dalrotia.Spotlight.Bootstrapper.Services.Navigation
{
    public class NavigationTimer : INavigationTimer, IDisposable
    {
        private readonly Stopwatch _stopwatch = new Stopwatch();
        private readonly Timer _navigateToSmallViewModelTimer;
        private readonly TimeSpan _delayAfterUserActionCompleted;
        private TimeSpan _interval;

        public NavigationTimer(IMessagingService messagingService, TimeSpan interval, TimeSpan delayAfterUserActionCompleted)
        {
            _interval = interval;
            _delayAfterUserActionCompleted = delayAfterUserActionCompleted;
            // AutoReset is false, so the timer fires once per enabling. Each re-enable below
            // restarts the count from the current Interval.
            _navigateToSmallViewModelTimer = new Timer
            {
                AutoReset = false
            };

            messagingService.Subscribe<MainWindowMoving>(OnMainWindowMoving);
            messagingService.Subscribe<MainWindowMoved>(OnMainWindowMoved);
            messagingService.Subscribe<CancelDialogShown>(OnCancelDialogShown);
            messagingService.Subscribe<CancelDialogNoCancel>(OnCancelDialogNoCancel);
        }

        public event EventHandler<EventArgs> Elapsed;

        public void Start()
        {
            // Reset followed by Start measures elapsed time from zero for this run.
            _stopwatch.Reset();
            _stopwatch.Start();

            _navigateToSmallViewModelTimer.Interval = _interval.TotalMilliseconds;
            _navigateToSmallViewModelTimer.Elapsed += OnTimerElapsed;
            _navigateToSmallViewModelTimer.Enabled = true;
        }

        public void Stop()
        {
            // Reset also stops the stopwatch, so move and dialog-shown messages are ignored after
            // Stop.
            _stopwatch.Reset();
            _navigateToSmallViewModelTimer.Elapsed -= OnTimerElapsed;
            _navigateToSmallViewModelTimer.Enabled = false;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _navigateToSmallViewModelTimer.Dispose();
            }
        }

        private void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            Elapsed?.Invoke(this, EventArgs.Empty);
        }

        private void OnMainWindowMoving(MainWindowMoving obj)
        {
            // The stopwatch keeps running during a move, so the time spent dragging still counts
            // against the interval.
            if (_stopwatch.IsRunning)
            {
                _navigateToSmallViewModelTimer.Enabled = false;
            }
        }

        private void OnMainWindowMoved(MainWindowMoved obj)
        {
            if (_stopwatch.IsRunning)
            {
                // Remaining time, floored at the user-action delay. Example: a 10 s interval with
                // 4 s elapsed and a 2 s delay gives Max(2000, 6000) = 6000 ms. With 9 s elapsed,
                // the remaining 1000 ms is raised to 2000 ms.
                _navigateToSmallViewModelTimer.Interval =
                    Math.Max(_delayAfterUserActionCompleted.TotalMilliseconds, (_interval - _stopwatch.Elapsed).TotalMilliseconds);
                _navigateToSmallViewModelTimer.Enabled = true;
            }
        }

        private void OnCancelDialogShown(CancelDialogShown obj)
        {
            if (_stopwatch.IsRunning)
            {
                // Unlike a move, this stops the stopwatch, so time with the dialog open does not
                // count against the interval.
                _stopwatch.Stop();
                _navigateToSmallViewModelTimer.Enabled = false;
            }
        }

        private void OnCancelDialogNoCancel(CancelDialogNoCancel obj)
        {
            // Resumes after the dialog closes without cancelling. The remaining time is taken from
            // the paused stopwatch under the same floor rule, and then the stopwatch resumes so
            // later moves are measured. This handler does not check IsRunning.
            _navigateToSmallViewModelTimer.Interval =
                Math.Max(_delayAfterUserActionCompleted.TotalMilliseconds, (_interval - _stopwatch.Elapsed).TotalMilliseconds);
            _navigateToSmallViewModelTimer.Enabled = true;
            _stopwatch.Start();
        }
    }
}
