/*
 * A notification-style popup that slides up from the bottom-right corner of the primary screen's
 * working area. It shows one of two views, chosen by popup type, and can close itself. With
 * AutoClose set, showing the popup starts a ten-second wait on a background task. When the wait
 * expires, AnimatedClose is marshalled to the UI dispatcher, which fades the window out over three
 * seconds and then closes it. Mouse entry cancels both pending waits, and mouse leave starts the
 * countdown again.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Styles.Windows;
using Microsoft.Practices.Unity;
using System.Windows.Input;

namespace Dalrotia.SystemSpeedup.UI.Views
{
    public partial class BootOptimizerPopup : CustomWindow, IShow, IHasDataContext, IHasOwner
    {
        /// <summary>
        /// Resolves the view model by a name built from the popup type, so BootTimeWindow gives
        /// "BootTimeWindowViewModel". The name depends on _popupType, which the typed constructor
        /// sets before the container injects this property.
        /// </summary>
        [Dependency]
        public IUnityContainer Container
        {
            set
            {
                DataContext = value.Resolve<object>(_popupType.ToString() + "ViewModel");
            }
        }

        public BootOptimizerPopup()
        {
            Radius = new CornerRadius(5);
            ResizePossible = false;
            ShowInTaskbar = false;
            WindowMargin = new Thickness(10);
            SizeToContent = SizeToContent.Height;

            // Captured here so that background tasks can marshal Close, AnimatedClose and the
            // opacity reset back to the thread that created the window.
            _mainDispatcher = Dispatcher.CurrentDispatcher;
            InitializeComponent();
        }

        public BootOptimizerPopup(BootOptimizerPopupType popupType) : this()
        {
            _popupType = popupType;

            // Only the view that matches the type is made visible; any other value leaves both
            // views as declared in markup.
            switch (_popupType)
            {
                case BootOptimizerPopupType.BootTimeWindow:
                    BootTimeView.Visibility = Visibility.Visible;
                    break;
                case BootOptimizerPopupType.StartupGuardWindow:
                    StartupGuardView.Visibility = Visibility.Visible;
                    break;
            }
        }

        public void SetOwner(object owner)
        {
            // An owner that is not a Window yields null, which leaves the popup unowned.
            Owner = owner as Window;
        }

        public bool AutoClose { get; set; }

        private static readonly TimeSpan SlidingDuration = TimeSpan.FromSeconds(0.5);
        private static readonly TimeSpan FadingDuration = TimeSpan.FromSeconds(3);
        private Dispatcher _mainDispatcher;
        private BootOptimizerPopupType _popupType;
        private CancellationTokenSource _closingTokenSource;
        private CancellationTokenSource _delayTokenSource;

        public void AnimatedShow()
        {
            // Places the popup right-aligned and just below the bottom edge of the working area.
            // For example, a 1920x1040 working area and a window 300 wide give Left 1620 and Top
            // 1040.
            Left = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width - Width;
            Top = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height;

            Show();

            // Slides the window up by its own height, so its bottom edge ends on the working
            // area's bottom edge.
            var animation = new DoubleAnimation
            {
                From = Top,
                To = Top - Height,
                Duration = SlidingDuration,
                EasingFunction = new QuarticEase { EasingMode = EasingMode.EaseOut }
            };
            BeginAnimation(TopProperty, animation);

            if (AutoClose)
            {
                CloseAfterDelay();
            }
        }

        void IShow.Show()
        {
            Show();
        }

        void IShow.Hide()
        {
            Hide();
        }

        bool? IShow.ShowDialog()
        {
            return ShowDialog();
        }

        void IShow.Close()
        {
            Close();
        }

        double IShow.Top
        {
            get { return Top; }
            set { Top = value; }
        }

        double IShow.Left
        {
            get { return Left; }
            set { Left = value; }
        }

        object IHasDataContext.DataContext
        {
            get { return DataContext; }
            set { DataContext = value; }
        }

        public void AnimatedClose()
        {
            var animation = new DoubleAnimation
            {
                From = 1,
                To = 0,
                Duration = FadingDuration
            };
            BeginAnimation(OpacityProperty, animation);

            // This token lets a later mouse entry stop the close while the fade is still running.
            _closingTokenSource = new CancellationTokenSource();
            TaskFactory.Start(
                "CloseBootTimePopup", 
                ProcessClosing, 
                _closingTokenSource.Token);
        }

        private void ProcessClosing()
        {
            // WaitOne returns true only if the token is cancelled within the fade duration; false
            // means the fade ran to its end.
            bool canceled = _closingTokenSource.Token.WaitHandle.WaitOne(FadingDuration);
            if (canceled)
            {
                _mainDispatcher.Invoke(new Action(() =>
                {
                    // Clearing the animation with null is needed because an active animation
                    // overrides the local Opacity value set on the next line.
                    BeginAnimation(OpacityProperty, null);
                    Opacity = 1;
                }));
            }
            else
            {
                _mainDispatcher.Invoke(new Action(Close));
            }
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            // Without AutoClose, nothing was scheduled, so hovering has nothing to cancel.
            if (!AutoClose)
            {
                return;
            }

            // Cancels both the fade-and-close wait and the ten-second delay, so the popup stays
            // open while the mouse is over it.
            if (_closingTokenSource != null)
            {
                _closingTokenSource.Cancel();
                _closingTokenSource = null;                
            }

            if (_delayTokenSource != null)
            {
                _delayTokenSource.Cancel();
                _delayTokenSource = null;
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            if (!AutoClose)
            {
                return;
            }

            // Each time the mouse leaves, a fresh ten-second countdown starts.
            CloseAfterDelay();
        }

        private void CloseAfterDelay()
        {
            _delayTokenSource = new CancellationTokenSource();
            TaskFactory.Start(
                "DelayHideBootTimePopup",
                ( () =>
                {
                    // Waits 10000 ms, which is ten seconds; true means a mouse entry cancelled the
                    // wait, so the popup stays.
                    bool hideTooltip = _delayTokenSource.Token.WaitHandle.WaitOne(10000);

                    if (!hideTooltip)
                    {
                        _mainDispatcher.Invoke(new Action(AnimatedClose));
                    }
                }),
                _delayTokenSource.Token);
        }

        private void OnContentRendered(object sender, EventArgs e)
        {
            try
            {
                // Uses the handle of this popup window itself, not the handle of its owner.
                IntPtr ownerHandle = new WindowInteropHelper(this).Handle;
                WinApi32Window.ActivateMainWindow(ownerHandle);
            }
            catch (Exception ex)
            {
                // An activation failure is only logged, so showing the popup goes on regardless.
                Log.Error(LogModule.UI, "Window activation failed: " + ex.Message);
            }
        }
    }
}
