/*
 * Slides a form in from, or out toward, the taskbar's notification area by shifting an offset on a
 * WinForms timer. Show and Hide set the start offset, end offset, step and finish test. Each tick
 * advances the offset and repositions the window through FormExtensions. On reaching the end it
 * stops the timer and runs the caller's finish action once. When the start and end positions fall
 * on different monitors, the animation jumps straight to the end. Full-screen changes re-place a
 * finished window at its final offset.
 */
using System;
using System.Windows.Forms;
using Dalrotia.OE.WinCore.Utility;


namespace Dalrotia.OE.UiCore
{
    public class SlideEffect : IDisposable
    {
        /// <summary>
        /// Tick interval in milliseconds. With Speed at 10 pixels per tick, a 200-pixel window
        /// takes 20 ticks, about half a second.
        /// </summary>
        private const int TimerSlideUpdateInterval = 25;
        private const int Speed = 10;

        /// <summary>
        /// Set by Show or Hide to compare the offset with the end offset in the direction of
        /// travel.
        /// </summary>
        private delegate bool FinishedDelegate(int current, int border);
        private delegate void MoveDelegate();

        private readonly MoveDelegate moveToNotificationArea;
        private int endMargin;
        private int currentMargin;
        private int maxMargin;
        private int marginStep;
        private Form window;
        private Timer timer;
        private FinishedDelegate isFinished;
        private Action finishAction;

        public SlideEffect(Form window)
        {
            this.window = window;
            moveToNotificationArea = () =>
                {
                    FormExtensions.MoveNativeToNotificationArea(this.window, currentMargin, maxMargin);
                };

            InitializeTimer();
            ActiveWindow.FullscreenChanged += OnFullscreenChanged;
        }

        private void OnFullscreenChanged(object sender, EventArgs eventArgs)
        {
            // Applies only once an animation has reached its end; isFinished is null before the
            // first Show or Hide.
            if (isFinished != null && isFinished(currentMargin, endMargin))
            {
                moveToNotificationArea();
            }
        }

        private void OnTimedEvent(object source, EventArgs e)
        {
            try
            {
                // For example, Show with height 200 steps -200, -190 and so on until 0 satisfies
                // >= 0.
                currentMargin += marginStep;

                if (isFinished(currentMargin, endMargin))
                {
                    // Clamps any overshoot so the final position is exactly the end offset.
                    currentMargin = endMargin;
                    window.Invoke(moveToNotificationArea);
                    timer.Stop();
                    if (finishAction != null)
                    {
                        window.Invoke(finishAction);
                        // Cleared after one run, so the action runs only once per Show or Hide.
                        finishAction = null;
                    }
                }
                else
                {
                    window.Invoke(moveToNotificationArea);
                }
            }
            catch(Exception ex)
            {
                // A failing move stops the animation, and the finish action is not run in that
                // case.
                LoggerFacade.GetCurrentClassLogger().Warn("Could not do slide animation: " + ex.Message);
                timer.Stop();
            }
        }

        private void InitializeTimer()
        {
            if(timer != null)
            {
                return;
            }

            timer = new Timer
                    {
                        Interval = TimerSlideUpdateInterval,
                        Enabled = false
                    };
            timer.Tick += OnTimedEvent;
        }

        private int GetInitialMargin()
        {
            var taskBarEdge = UiNativeMethods.TaskBar.Object.GetTaskBarEdge();

            // The offset range equals the window's size across the taskbar edge. An unknown edge
            // gives 0, which finishes on the first tick.
            switch (taskBarEdge)
            {
                case UiNativeMethods.TaskBar.TaskBarEdge.Top:
                case UiNativeMethods.TaskBar.TaskBarEdge.Bottom:
                    return window.Height;
                case UiNativeMethods.TaskBar.TaskBarEdge.Left:
                case UiNativeMethods.TaskBar.TaskBarEdge.Right:
                    return window.Width;
                default:
                    return 0;
            }
        }

        public void Show(Action finishAction)
        {
            if (window == null || window.IsDisposed || disposedValue)
            {
                return;
            }
            maxMargin = GetInitialMargin();
            // Starts fully offset by the window's size and moves to offset 0.
            currentMargin = -1 * maxMargin;
            endMargin = 0;
            marginStep = Speed;
            isFinished = (current, border) => current >= border;

            moveToNotificationArea();
            // The window is shown at its starting position with zero opacity.
            window.Opacity = 0;
            window.AllowTransparency = true;
            window.Show();
            this.finishAction = finishAction;

            // If the path crosses monitors, the offset is set to the end so the first tick
            // completes the animation.
            if (!CanAnimate())
            {
                currentMargin = endMargin;
            }

            timer.Start();
        }

        public void Hide(Action finishAction)
        {
            if (window == null || window.IsDisposed || disposedValue)
            {
                return;
            }

            maxMargin = GetInitialMargin();
            currentMargin = 0;
            // The reverse of Show: runs from 0 to minus the window's size with a negative step.
            endMargin = -1 * maxMargin;
            marginStep = -1 * Speed;
            isFinished = (current, border) => current <= border;
            this.finishAction = finishAction;

            if (!CanAnimate())
            {
                currentMargin = endMargin;
            }

            timer.Start();
        }

        private bool CanAnimate()
        {
            // Compares the window's position at offset 0 with its position at full offset.
            var first = FormExtensions.GetNotificationAreaPosition(window, 0);
            var second = FormExtensions.GetNotificationAreaPosition(window, -1 * maxMargin);
            var edge = UiNativeMethods.TaskBar.Object.GetTaskBarEdge();

            // For right and bottom taskbars, the test points move to the window's far right or
            // bottom pixel.
            if (edge == UiNativeMethods.TaskBar.TaskBarEdge.Right)
            {
                first.X += window.Width - 1;
                second.X += window.Width - 1;
            }

            if (edge == UiNativeMethods.TaskBar.TaskBarEdge.Bottom)
            {
                first.Y += window.Height - 1;
                second.Y += window.Height - 1;
            }

            // Animation is allowed only when both points are on the same monitor.
            return !UiNativeMethods.Monitor.CheckIfPointsAreOnDifferentMonitors(first, second);
        }

        #region IDisposable Support
        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (timer != null)
                    {
                        timer.Stop();
                        timer.Dispose();
                    }

                    // Unsubscribed so that full-screen changes no longer call into this instance.
                    ActiveWindow.FullscreenChanged -= OnFullscreenChanged;
                }

                // After disposal, Show and Hide return early because window is null and
                // disposedValue is set.
                window = null;

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
