/*
 * Shows and hides a popup window anchored to the taskbar notification area. Show skips the call if
 * the window is already visible, was hidden less than 500 ms ago, or another Show is still
 * running. Otherwise it sets the window height and arrow for the taskbar edge, aligns the window
 * to the tray icon, plays a slide-in storyboard and asks the view model host for the service list.
 * Hide either hides at once or plays a slide-out storyboard, and the storyboard's completion
 * handler does the real hide. If the tray icon cannot be located, a timer keeps retrying the
 * positioning until the tray process has a window.
 */
namespace Dalrotia.OE.MiniGui
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Interop;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using Dalrotia.OE.UiCore;
    using Dalrotia.OE.WinCore;
    using Dalrotia.OE.WinCore.Utility;
    using Dalrotia.OE.WinCore.Interface.GUIHelpers;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : IMiniGuiWindow
    {
        /// <summary>
        /// Static, so one lock is shared by every instance; it serialises the timer callback's
        /// check, reposition and disposal.
        /// </summary>
        private static readonly object RearangeWindowPositionLockObject = new object();
        /// <summary>
        /// Wraps the first MiniGuiBorder in the grid. Its IsVisible flag decides whether the window
        /// and footer heights grow or shrink when the arrow is toggled.
        /// </summary>
        private readonly MiniGuiArrowHelper miniGuiArrow;

        private readonly IWindowHelperWpf windowHelper;
        private readonly IJavaScriptDetector javaScriptDetector;
        private readonly AnimationHelper slideInAnimation;
        private readonly AnimationHelper slideOutAnimation;
        /// <summary>
        /// The three pass behaviours attach to the scroll viewer and are reset on every successful
        /// Show.
        /// </summary>
        private readonly MouseEventPassBehavior profilePhotoMouseEventPassBehavior;
        private readonly MouseEventPassBehavior administratorProfilePhotoMouseEventPassBehavior;
        private readonly MouseEventPassBehavior restartButtonMouseEventPassBehavior;

        /// <summary>
        /// Created only when the taskbar is at the bottom and no tray icon position is found. The
        /// callback nulls it after a successful reposition.
        /// </summary>
        private Timer rearangeWindowPositionTimer;

        /// <summary>
        /// Required to check if mini gui is shown for the first time and we can't safely redraw it.
        /// </summary>
        private DateTime? lastTimeWindowWasClosed;

        /// <summary>
        /// 0 or 1, changed only through Interlocked, so overlapping Show calls cannot both run the
        /// opening sequence.
        /// </summary>
        private int isShowingMiniGui;

        public event EventHandler Hidden;
        public event EventHandler MiniguiOpened;

        /// <summary>
        /// Culture, resource placeholders, merged dictionaries and the view model host are set up
        /// before InitializeComponent. Named elements such as profileView and grid are used only
        /// after it, because they do not exist before the XAML is loaded.
        /// </summary>
        public MainWindow(
            Communicator.Interface.IMessageBroker messageBroker,
            IWindowHelperWpf windowHelper,
            IUriHandler uriHandler,
            IBackendConnectionStateProvider backendConnectionStateProvider,
            IJavaScriptDetector javaScriptDetector)
        {
            CultureSetter.SetDefaultCultureDefinedInAppsettings();
            ResourcePlaceholderInitializer.Initialize(typeof(Properties.ResourcesEvreBexMiniGui), "Dalrotia.OE.MiniGui.Properties.ResourcesEvreBexMiniGui", typeof(Properties.ResourcesEvreBexMiniGui).Assembly);

            this.UriHandler = uriHandler;

            DashboardAccessor.Instance.SetUriHandler(this.UriHandler);

            this.InitializeResources();
            // This is set before the font-cache call below, which dispatches through the same
            // helper.
            UiThreadHelper.UiWindow = this;
            this.ViewModelHost = new ViewModelHost(messageBroker, new ServiceStatusMonitor(), this.UriHandler, backendConnectionStateProvider);

            this.InitializeComponent();

            this.slideInAnimation = new AnimationHelper(this, "BottomUpSlideIn");
            this.slideOutAnimation = new AnimationHelper(this, "SlideOut");
            // Slide-out only animates; this handler performs the real hide once the storyboard
            // finishes.
            this.slideOutAnimation.StoryBoardCompleted += this.SlideOutAnimationStoryBoardCompleted;

            this.profilePhotoMouseEventPassBehavior = this.CreateMouseEventPassBehavior(this.profileView.profilePhoto);
            this.administratorProfilePhotoMouseEventPassBehavior = this.CreateMouseEventPassBehavior(this.profileView.administratorProfilePhoto);
            this.restartButtonMouseEventPassBehavior = this.CreateMouseEventPassBehavior(this.profileView.RestartButton);

            // GetMiniGuiBorder uses First, so construction throws if the grid has no MiniGuiBorder
            // child.
            this.miniGuiArrow = new MiniGuiArrowHelper(this.GetMiniGuiBorder());

            this.windowHelper = windowHelper;
            this.javaScriptDetector = javaScriptDetector;

            TriggerWpfFontCacheInitAsync();

            // With this empty handler attached, the event always has at least one subscriber.
            this.MiniguiOpened += (sender, args) =>
            {
            };
        }

        public ViewModelHost ViewModelHost { get; private set; }

        public bool IsVisible
        {
            // Both conditions must hold: a collapsed grid of height 0 counts as not visible even
            // when Visibility is Visible.
            get { return this.grid.Height > 0 && this.Visibility == Visibility.Visible; }
        }

        public bool IsMinimized
        {
            get { return this.WindowState == WindowState.Minimized; }
        }

        public IntPtr Handle
        {
            // WindowInteropHelper returns IntPtr.Zero until the window's native source exists.
            get { return new WindowInteropHelper(this).Handle; }
        }

        public ServicesStatus ServicesStatus
        {
            get { return this.ViewModelHost.ServicesStatus; }
        }

        public IUriHandler UriHandler { get; private set; }

        /// <summary>
        /// Renders an empty Arial 12 string into a throwaway DrawingVisual on the UI thread;
        /// nothing is displayed and the visual is discarded.
        /// </summary>
        private static void TriggerWpfFontCacheInitAsync()
        {
            UiThreadHelper.InvokeUiThread(
                () =>
                {
                    var dummyDrawing = new DrawingVisual();
                    using (var context = dummyDrawing.RenderOpen())
                    {
                        context.DrawText(
                            new FormattedText(
                                string.Empty,
                                System.Globalization.CultureInfo.CurrentCulture,
                                FlowDirection.LeftToRight,
                                new Typeface("Arial"),
                                12,
                                new DrawingBrush()),
                            new Point(0, 0));
                    }
                });
        }

        /// <summary>
        /// Attaches to the scroll viewer over the given element, with an empty first list and a
        /// second list holding the services view and the notification area.
        /// </summary>
        private MouseEventPassBehavior CreateMouseEventPassBehavior(FrameworkElement underlyingElement)
        {
            return MouseEventPassBehavior.Attach(
                this.activeAreaScrollViewer,
                underlyingElement,
                new List<FrameworkElement>(),
                new List<FrameworkElement>
                    {
                        this.activeAreaServicesView,
                        this.profileView.NotificationArea
                    }
                );
        }

        /// <summary>
        /// Any InvalidOperationException from activation is swallowed, so Show and Restore never
        /// fail because of it.
        /// </summary>
        private void ActivateWindow()
        {
            try
            {
                this.Activate();
                this.Focus();
            }
            catch (InvalidOperationException)
            {
            }
        }

        /// <summary>
        /// Later merged dictionaries win on duplicate keys, so ControlStyles.xaml overrides
        /// scrollBar.xaml where they clash.
        /// </summary>
        private void InitializeResources()
        {
            var commonResourceDictionary = new ResourceDictionary { Source = new Uri("Dalrotia.OE.MiniGui;component/scrollBar.xaml", UriKind.RelativeOrAbsolute) };
            var controlStyleResourceDictionary = new ResourceDictionary { Source = new Uri("Dalrotia.OE.MiniGui;component/ControlStyles.xaml", UriKind.RelativeOrAbsolute) };

            this.Resources.MergedDictionaries.Add(commonResourceDictionary);
            this.Resources.MergedDictionaries.Add(controlStyleResourceDictionary);
        }

        /// <summary>
        /// The checks run in a fixed order. A visible window is only reactivated, and a window
        /// hidden under 500 ms ago is left closed. That covers a click that first deactivates (and
        /// so hides) the window and then asks to show it again.
        /// </summary>
        public void Show()
        {
            if (this.IsVisible)
            {
                this.ActivateWindow();
                return;
            }

            if (this.WindowWasRecentlyClosed())
            {
                return;
            }

            // CompareExchange returns the previous value; 1 means another Show already holds the
            // flag.
            if (1 == Interlocked.CompareExchange(ref this.isShowingMiniGui, 1, 0))
            {
                return;
            }

            try
            {
                // Forces a height change so layout is recalculated before positioning.
                this.InvalidateHeight();

                if (this.Visibility == Visibility.Hidden)
                {
                    this.Visibility = Visibility.Visible;
                }

                // Position and scroll are set before the animation and base.Show, so the window
                // appears in place.
                this.SetWindowPosition();
                this.activeAreaScrollViewer.ScrollToTop();

                this.StartSlideInAnimation();
                base.Show();

                this.windowHelper.HideFromAltTab(this);

                // Tracking is deferred by 500 ms and carries whether JavaScript is enabled in the
                // Internet settings zones.
                OeMixpanelEventTracker.Instance.TrackEventDeferredAsync(
                    "Launcher Opened",
                    500,
                    new Dictionary<string, object> { { "Internet Explorer JavaScript Enabled", this.javaScriptDetector.GetInternetSettingsZonesJavascriptIsEnabled() } });

                this.ViewModelHost.RequestServiceList();

                this.profilePhotoMouseEventPassBehavior.Reset();
                this.restartButtonMouseEventPassBehavior.Reset();
                this.administratorProfilePhotoMouseEventPassBehavior.Reset();

                this.ViewModelHost.ActiveServicesViewModel.ActiveServicesView.Refresh();
                this.ActivateWindow();
            }
            finally
            {
                // Runs in finally, so an exception above cannot leave the flag stuck at 1 and
                // block every later Show.
                Interlocked.Exchange(ref this.isShowingMiniGui, 0);
            }
        }

        public void Minimize()
        {
            this.Hide(HideMode.Animate);
        }

        public void Restore()
        {
            this.ActivateWindow();
        }

        /// <summary>
        /// Size is driven only by the arrow logic; both sizing requests always throw.
        /// </summary>
        public void FixWindowSize(int width, int height)
        {
            throw new NotSupportedException();
        }

        public void Resize(int width, int height)
        {
            throw new NotSupportedException();
        }

        private void InvalidateHeight()
        {
            // For example, a height of 400 becomes 401 and then 400 again; the net size is
            // unchanged, but WPF sees two changes.
            var height = this.Height;
            this.Height = height + 1;
            this.Height = height;
        }

        private void StartSlideInAnimation()
        {
            this.slideInAnimation.Begin(this.grid);
        }

        /// <summary>
        /// Example: closed at time T. A Show at T+300 ms gives 300 ≤ 500 and returns true; at T+600
        /// ms it returns false. With no recorded close, the result is always false.
        /// </summary>
        private bool WindowWasRecentlyClosed()
        {
            if (this.lastTimeWindowWasClosed.HasValue)
            {
                var currentDateTime = DateTime.Now;
                var timeFromLastWindowClose = currentDateTime - this.lastTimeWindowWasClosed;
                return timeFromLastWindowClose <= TimeSpan.FromMilliseconds(500);
            }

            return false;
        }

        /// <summary>
        /// Arrow visibility comes first because it changes Height. MoveToTrayIcon runs last and may
        /// override the Left set by MoveToNotificationArea.
        /// </summary>
        private void SetWindowPosition()
        {
            this.SetArrowVisibility();
            this.windowHelper.MoveToNotificationArea(this, 0);
            this.MoveToTrayIcon();
        }

        /// <summary>
        /// Auto-hide always removes the arrow. Only a bottom taskbar shows it, and unlisted edge
        /// values leave the arrow and height unchanged.
        /// </summary>
        private void SetArrowVisibility()
        {
            if (UiNativeMethods.TaskBar.IsAutoHideEnabled())
            {
                this.HideArrowAndAdjustSize();
                return;
            }

            var taskBarEdge = UiNativeMethods.TaskBar.Object.GetTaskBarEdge();
            switch (taskBarEdge)
            {
                case UiNativeMethods.TaskBar.TaskBarEdge.Bottom:
                    this.ShowArrowAndAdjustSize();
                    break;
                case UiNativeMethods.TaskBar.TaskBarEdge.Left:
                case UiNativeMethods.TaskBar.TaskBarEdge.Top:
                case UiNativeMethods.TaskBar.TaskBarEdge.Right:
                    this.HideArrowAndAdjustSize();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Hidden is raised in both modes. ChangeVisibility hides at once and records no close
        /// time, so it never blocks a following Show. Animate stops any running storyboards, stamps
        /// the close time and starts slide-out.
        /// </summary>
        public void Hide(HideMode hideMode)
        {
            this.Hidden.SafeInvoke(this, new EventArgs());

            if (hideMode == HideMode.ChangeVisibility)
            {
                base.Hide();
                return;
            }

            if (this.slideInAnimation.IsInProgress())
            {
                this.slideInAnimation.Stop();
            }

            if (this.slideOutAnimation.IsInProgress())
            {
                this.slideOutAnimation.Stop();
            }

            this.lastTimeWindowWasClosed = DateTime.Now;
            this.slideOutAnimation.Begin(this.grid);
        }

        private void SlideOutAnimationStoryBoardCompleted(object sender, EventArgs e)
        {
            base.Hide();
        }

        /// <summary>
        /// Callers holding a MainWindow reference get the animated hide. A call through a base
        /// Window reference still reaches Window.Hide, because this method hides rather than
        /// overrides.
        /// </summary>
        public new void Hide()
        {
            this.Hide(HideMode.Animate);
        }

        /// <summary>
        /// The IsVisible guard makes this idempotent. Example: height 420 with a 20-unit arrow
        /// becomes 400, and the footer also loses 20.
        /// </summary>
        private void HideArrowAndAdjustSize()
        {
            if (this.miniGuiArrow.IsVisible)
            {
                this.miniGuiArrow.Hide();
                this.SetHeight(this.Height - this.miniGuiArrow.Height);
                this.footerView.Height -= this.miniGuiArrow.Height;
            }
        }

        /// <summary>
        /// Mirror of the hide path; the guard prevents adding the arrow height twice.
        /// </summary>
        private void ShowArrowAndAdjustSize()
        {
            if (!this.miniGuiArrow.IsVisible)
            {
                this.miniGuiArrow.Show();
                this.SetHeight(this.Height + this.miniGuiArrow.Height);
                this.footerView.Height += this.miniGuiArrow.Height;
            }
        }

        /// <summary>
        /// Only a bottom taskbar is handled; other edges keep the position from
        /// MoveToNotificationArea.
        /// </summary>
        private void MoveToTrayIcon()
        {
            var taskBarEdge = UiNativeMethods.TaskBar.Object.GetTaskBarEdge();

            switch (taskBarEdge)
            {
                case UiNativeMethods.TaskBar.TaskBarEdge.Bottom:
                    // A missing position starts the retry timer; the window stays where
                    // MoveToNotificationArea put it.
                    var trayIconPosition = TrayIcon.GetPosition("Dalrotia.Systray");
                    if (!trayIconPosition.HasValue)
                    {
                        this.CreateRearangeWindowPositionTimer();
                        return;
                    }

                    var point = trayIconPosition.Value.ToWpfCoordinates();
                    var left = point.X;

                    Rect workArea = SystemParameters.WorkArea;
                    // Example: Width 300, work-area Right 1920, icon X 1850. Then 70 ≤ 150, so
                    // Left is kept and the arrow moves to 300 − 70 = 230. With icon X 1000, Left
                    // becomes 850, centring the window on the icon.
                    var isInLeftCorner = (workArea.Right - left) <= (this.Width / 2);
                    if (isInLeftCorner)
                    {
                        this.miniGuiArrow.MoveToPositionX((int)(this.Width - (SystemParameters.WorkArea.Right - left)));
                        return;
                    }

                    this.Left = left - (this.Width / 2);
                    this.miniGuiArrow.MoveToDefaultPosition();
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// First throws InvalidOperationException if no MiniGuiBorder child exists.
        /// </summary>
        private MiniGuiBorder GetMiniGuiBorder()
        {
            return this.grid.Children.OfType<MiniGuiBorder>().First();
        }

        private void SetHeight(double height)
        {
            this.Height = height;
            this.AdjustSlideInAnimation();
        }

        /// <summary>
        /// Writes the current Height into the last keyframe of the storyboard's first child, so
        /// slide-in ends at the new height. It returns silently if the storyboard, its first child
        /// or its keyframes are missing.
        /// </summary>
        private void AdjustSlideInAnimation()
        {
            var resource = this.Resources["BottomUpSlideIn"] as Storyboard;

            if (resource == null || resource.Children.Count == 0)
            {
                return;
            }

            var children = resource.Children.ToList();
            var doubleAnimationUsingKeyFramesAnimation =
                children[0] as DoubleAnimationUsingKeyFrames;

            if (doubleAnimationUsingKeyFramesAnimation == null)
            {
                return;
            }

            if (doubleAnimationUsingKeyFramesAnimation.KeyFrames.Count > 0)
            {
                doubleAnimationUsingKeyFramesAnimation.KeyFrames[doubleAnimationUsingKeyFramesAnimation.KeyFrames.Count - 1].Value =
                    this.Height;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. Under the lock it skips ticks after the timer is cleared,
        /// or while the tray process has no window. Positioning is marshalled to the UI thread,
        /// then the timer is disposed and nulled, so queued ticks return early.
        /// </summary>
        private void OnRearangeWindowPositionTimerCallback(object state)
        {
            lock (RearangeWindowPositionLockObject)
            {
                if (this.rearangeWindowPositionTimer == null || !this.IsSystrayRunning())
                {
                    return;
                }

                UiThreadHelper.InvokeUiThread(this.SetWindowPosition);

                this.rearangeWindowPositionTimer.Dispose();
                this.rearangeWindowPositionTimer = null;
            }
        }

        /// <summary>
        /// The first attempt comes after 1 s, then one every 5 s until the callback succeeds.
        /// </summary>
        private void CreateRearangeWindowPositionTimer()
        {
            this.rearangeWindowPositionTimer = new Timer(this.OnRearangeWindowPositionTimerCallback, null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(5));
        }

        /// <summary>
        /// Only the first process with that name is checked; it counts as running only if it owns
        /// at least one window handle.
        /// </summary>
        private bool IsSystrayRunning()
        {
            var systray = Process.GetProcessesByName("Dalrotia.Systray").FirstOrDefault();

            if (systray == null)
            {
                return false;
            }

            return ProcessUtilities.GetProcessWindowHandles(systray).Any();
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only managed resources are released; with disposing false nothing happens. The host is
        /// nulled so a second call skips it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            if (this.rearangeWindowPositionTimer != null)
            {
                this.rearangeWindowPositionTimer.Dispose();
            }

            if (this.ViewModelHost != null)
            {
                this.ViewModelHost.Dispose();
                this.ViewModelHost = null;
            }
        }

        /// <summary>
        /// Losing focus slides the window out, but only while it is visible, which avoids replaying
        /// slide-out on a hidden window.
        /// </summary>
        private void MainWindow_Deactivated(object sender, EventArgs e)
        {
            if (this.IsVisible)
            {
                this.Hide();
            }
        }

        /// <summary>
        /// While the notification status is "ShowNotification", the close button dismisses the
        /// notification area instead of the window.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.ViewModelHost.ProfileViewModel.ServicesStatus.Notification.Status == "ShowNotification")
            {
                this.ViewModelHost.ProfileViewModel.OnCloseNotificationArea();
            }
            else
            {
                this.Hide();
            }
        }

        /// <summary>
        /// The handler is copied to a local, so an unsubscribe on another thread between the null
        /// check and the call cannot cause a null invocation.
        /// </summary>
        protected virtual void OnMiniguiOpened()
        {
            var handler = this.MiniguiOpened;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
