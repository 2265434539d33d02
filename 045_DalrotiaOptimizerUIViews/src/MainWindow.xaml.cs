/*
 * Hosts the application's main WPF window. It applies the selected language culture before
 * building the XAML, and it re-applies window chrome and title-bar sizing whenever the window
 * state changes. It also hooks the Win32 message loop, republishing selected messages through
 * WindowMessage and rewriting WM_GETMINMAXINFO to fit the nearest monitor's work area. The Unity
 * container arrives through the Container setter, which also supplies the view model and registers
 * the content and button regions; ShowNewFeature and OnVisibilityChanged later resolve from that
 * container. An optional ads area enlarges the window and hosts a WebBrowser whose later
 * navigations are cancelled and passed on to AdClicked.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Resources;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Infrastructure.Exception;
using Dalrotia.Optimizer.UI.Common;
using Dalrotia.Optimizer.UI.Views.Windows;
using Microsoft.Practices.Unity;
using Microsoft.Windows.Shell;

namespace Dalrotia.Optimizer.UI.Views {
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : IShow, IHasDataContext, IHasOwner, IAdsManager, INewFeatureOverlay {
        /// <summary>
        /// A zero caption height leaves dragging to the custom TitleArea, and the 5-pixel resize
        /// border keeps the edges resizable. On Windows 10 or later this chrome is attached only
        /// outside the Normal state; on earlier systems it is attached once.
        /// </summary>
        private readonly WindowChrome _windowChrome = new WindowChrome() {
            CaptionHeight = 0, 
            CornerRadius = new CornerRadius(0),
            ResizeBorderThickness = new Thickness(5)
        };

        public MainWindow() {
            // The culture is set before InitializeComponent so that resources and bindings parsed
            // from the XAML pick up the chosen language.
            GlobalFunctions.SetCulture(global::Dalrotia.Optimizer.UI.Common.Language.GetSelectedLanguage().CultureCode);
            // Overriding the Language default on FrameworkElement makes every element format bound
            // values with the current culture's language tag, not the WPF default.
            LanguageProperty.OverrideMetadata(typeof (FrameworkElement), new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));

            // Every transition to visible, including the first Show, triggers the deferred
            // unhandled-exception check in OnVisibilityChanged.
            IsVisibleChanged += OnVisibilityChanged;

            InitializeComponent();
        }

        /// <summary>
        /// Lets the pre-Windows 10 branch attach the chrome only once; later calls change only
        /// sizes and borders.
        /// </summary>
        bool _firstSetupWindowsStyle = true;

        /// <summary>
        /// Called on load and on each state change. For example, on Windows 7 when maximized, the
        /// title row becomes 66 + 4 + 2 = 72 with a 4-pixel inset on the top and sides and no
        /// border; when restored, it is 66 with a 1-pixel border.
        /// </summary>
        void SetupWindowStyle() {
            if (GlobalFunctions.IsWin10OrHigher()) {
                //win10
                if (WindowState == WindowState.Normal) {
                    // On Windows 10, the Normal state detaches the chrome and shrinks the title
                    // row to 58 with a 4-pixel bottom margin; the other states reattach it with a
                    // 66 row.
                    WindowChrome.SetWindowChrome(OptimizerMainWindow, null);
                    MainGrid.RowDefinitions[0].Height = new GridLength(58);
                    TitleArea.Margin = new Thickness(0, 0, 0, 4);
                } else {
                    WindowChrome.SetWindowChrome(OptimizerMainWindow, _windowChrome);
                    MainGrid.RowDefinitions[0].Height = new GridLength(66);
                    TitleArea.Margin = new Thickness(0);
                }
            } else {
                //Win 7/8
                if (_firstSetupWindowsStyle) {
                    _firstSetupWindowsStyle = false;
                    WindowChrome.SetWindowChrome(OptimizerMainWindow, _windowChrome);
                }

                if (WindowState == WindowState.Normal) {
                    MainGrid.RowDefinitions[0].Height = new GridLength(66);
                    TitleArea.Margin = new Thickness(0);
                    BorderThickness = new Thickness(1);
                    BorderBrush = new BrushConverter().ConvertFrom("#CFD6DC") as SolidColorBrush;
                } else {
                    MainGrid.RowDefinitions[0].Height = new GridLength(66 + 4 + 2);
                    TitleArea.Margin = new Thickness(4, 4, 4, 0);
                    BorderThickness = new Thickness(0);
                }
            }
            // Minimized matches neither branch, so the restore glyph keeps showing the state from
            // before minimizing.
            if (WindowState == WindowState.Maximized) {
                RestoreButton.Content = "\uE084";
            } else if (WindowState == WindowState.Normal) {
                RestoreButton.Content = "\uE077";
            }
        }

        /// <summary>
        /// Applies the style for the starting WindowState; later changes arrive through
        /// OnStateChanged. The drag handler is attached only here, so the title area is not
        /// draggable before load.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e) {
            SetupWindowStyle();//setup

            TitleArea.MouseLeftButtonDown += TitleAreaOnMouseLeftButtonDown;
        }

        /// <summary>
        /// A double click toggles maximize through RestoreWindow; any other left press starts a
        /// window drag.
        /// </summary>
        private void TitleAreaOnMouseLeftButtonDown(object sender, MouseButtonEventArgs args) {
            if (args.ClickCount == 2) {
                RestoreWindow(RestoreButton, args);
            }
            else {
                DragMove();
            }
        }

        /// <summary>
        /// Only the change to visible is handled. A 100 ms sleep is started, and its continuation
        /// runs on the synchronization context captured below, so the exception service is
        /// consulted after the window has had time to show. This requires _container to have been
        /// injected already.
        /// </summary>
        void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e) {
            if ((bool)e.NewValue) {
                var result = TaskFactory.Start(MethodInfo.GetCurrentMethod().Name, () => Thread.Sleep(100), null); //some magic needed to show any loading errors

                // Captured on the thread raising IsVisibleChanged, so the continuation returns to
                // the UI dispatcher.
                var uic = System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext();
                result.ContinueWith(_ => _container.Resolve<IExceptionService>().ResolveUnhandledExceptions(), uic);
            }
        }

        /// <summary>
        /// Runs after the first render, once the native handle exists. Failures are only logged, so
        /// a failed activation does not stop startup.
        /// </summary>
        void OnContentRendered(object sender, EventArgs e) {
            //Check if the window has been activated (because of a cold start)
            try {

                //Get window handle
                var hwnd = new WindowInteropHelper(this).Handle;
                
                //Activate Window
                WinApi32Window.ActivateMainWindow(hwnd);

            } catch (Exception ex) {
                Log.Error(LogModule.Administration, "Window activation failed: " + ex.Message);
            }
        }

        /// <summary>
        /// The owner argument is ignored; the interface is satisfied without any effect.
        /// </summary>
        public void SetOwner(object owner) {
        }

        public override void OnApplyTemplate() {
            // The hook waits for SourceInitialized because the native handle is not available
            // before then.
            this.SourceInitialized += (sender, args) => {
                var hwnd = new WindowInteropHelper(this).Handle;
                if (hwnd != IntPtr.Zero) {
                    HwndSource.FromHwnd(hwnd).AddHook(WindowProc);
                }
            };
            base.OnApplyTemplate();
        }

        [DllImport("user32")]
        internal static extern bool GetMonitorInfo(IntPtr hMonitor, MONITORINFO lpmi);

        [DllImport("User32")]
        internal static extern IntPtr MonitorFromWindow([In]IntPtr handle, int flags);

        /// <summary>
        /// Raised from WindowProc for close, end-session, copy-data and WM_USER+1 to +3 messages,
        /// carrying the raw message parameters.
        /// </summary>
        public event EventHandler<WindowMessageEventArgs> WindowMessage;

        /// <summary>
        /// The delegate is copied before the null test so that an unsubscribe between the check and
        /// the call cannot invoke null.
        /// </summary>
        protected void OnWindowMessage(WindowMessageEventArgs e) {
            var handler = WindowMessage;
            if (handler != null) {
                handler(null, e);
            }
        }

        /// <summary>
        /// Messages are only observed: handled is never set and Zero is returned, so WPF's default
        /// processing still runs for every message, including WM_GETMINMAXINFO after it has been
        /// edited in place.
        /// </summary>
        private IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) {
            switch (msg) {
                //https://www.autoitscript.com/autoit3/docs/appendix/windows-messages
                case 0x0010: //WM_CLOSE
                case 0x0011: //WM_QUERYENDSESSION
                case 0x004A: //WM_COPYDATA
                case 0x0401: //WM_USER + 1
                case 0x0402: //WM_USER + 2
                case 0x0403: //WM_USER + 3
                    OnWindowMessage(new WindowMessageEventArgs(hwnd, msg, wParam, lParam));
                    break;
                case 0x0024/*WM_GETMINMAXINFO*/:
                    WmGetMinMaxInfo(hwnd, lParam);
                    break;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Rewrites the maximize geometry so that a chrome-styled maximized window covers the work
        /// area instead of the whole monitor, leaving the taskbar visible. Positions are relative
        /// to the monitor origin. Example: a monitor spanning (0,0)-(1920,1080) with a 40-high
        /// bottom taskbar has a work area of (0,0)-(1920,1040), giving ptMaxPosition (0,0) and
        /// ptMaxSize 1920 x 1040.
        /// </summary>
        private static void WmGetMinMaxInfo(IntPtr hwnd, IntPtr lParam) {
            // The native structure is copied out, edited, and written back at the end; changing
            // mmi alone would not reach Windows.
            var mmi = (MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(MINMAXINFO));

            // Adjust the maximized size and position to fit the work area of the correct monitor
            const int MonitorDefaulttonearest = 0x00000002;

            // Nearest-monitor lookup returns a monitor even when the window straddles monitors or
            // lies outside all of them.
            var monitor = MonitorFromWindow(hwnd, MonitorDefaulttonearest);

            if (monitor != IntPtr.Zero) {
                var monitorInfo = new MONITORINFO();
                // cbSize is preset by the MONITORINFO field initializer, as the API expects.
                GetMonitorInfo(monitor, monitorInfo);
                var rcWorkArea = monitorInfo.rcWork;
                var rcMonitorArea = monitorInfo.rcMonitor;
                mmi.ptMaxPosition.x = Math.Abs(rcWorkArea.left - rcMonitorArea.left);
                mmi.ptMaxPosition.y = Math.Abs(rcWorkArea.top - rcMonitorArea.top);
                mmi.ptMaxSize.x = Math.Abs(rcWorkArea.right - rcWorkArea.left);
                mmi.ptMaxSize.y = Math.Abs(rcWorkArea.bottom - rcWorkArea.top);
            }

            // MINMAXINFO holds only integers, so releasing the old block's contents has nothing to
            // free and this is a plain overwrite.
            Marshal.StructureToPtr(mmi, lParam, true);
        }

        /// <summary>
        /// Extra width and height that the ads column adds to both the window size and its minimum
        /// size.
        /// </summary>
        private const double ADS_WIDTH = 164;
        private const double ADS_HEIGHT = 90;

        /// <summary>
        /// The _adsAreaExists flag makes repeat calls do nothing. A normal window grows by 164 x 90
        /// and shifts left and up by half of that (82 and 45), so it expands around its center; a
        /// maximized window keeps its size, and only the minimums and the column width change.
        /// </summary>
        public void CreateAdsArea() {
            //Set ads column width
            if (!_adsAreaExists) {
                if (this.WindowState != WindowState.Maximized) {
                    //Make window higher by the ads height
                    Width += ADS_WIDTH;
                    Height += ADS_HEIGHT;

                    //... so it does not move off screen
                    this.Left -= ADS_WIDTH / 2;
                    this.Top -= ADS_HEIGHT / 2;
                } 
                this.MinWidth += ADS_WIDTH;
                this.MinHeight += ADS_HEIGHT;
                AdsColumn.Width = new GridLength(ADS_WIDTH);
                _adsAreaExists = true;
            }
        }

        private bool _adsAreaExists = false;

        /// <summary>
        /// Undoes CreateAdsArea but clamps the minimums at 850 x 600. Example: a MinWidth of 1014
        /// becomes 850; a non-maximized width of 1200 becomes 1036, and the window moves right by
        /// 82. A subtraction result of zero or less falls back to the minimum size.
        /// </summary>
        public void RemoveAdsArea() {
            //Set ads column width
            if (_adsAreaExists) {
                var minHeight = this.MinHeight -= ADS_HEIGHT;
                var minWidth = this.MinWidth - ADS_WIDTH;

                this.MinHeight = minHeight > 600 ? minHeight : 600;
                this.MinWidth = minWidth > 850 ? minWidth : 850;

                if (this.WindowState != WindowState.Maximized) {
                    //Revert window height to previous state
                    var width = this.Width - ADS_WIDTH;
                    var height = this.Height - ADS_HEIGHT;
                    
                    this.Width = width > 0 ? width : this.MinWidth;
                    this.Height = height > 0 ? height : this.MinHeight;

                    this.Left += ADS_WIDTH / 2;
                    this.Top += ADS_HEIGHT  / 2;
                } 
                AdsColumn.Width = new GridLength(0);
                _adsAreaExists = false;
            }
        }

        /// <summary>
        /// Runs once until HideAds. Pack URIs are read from application resources and streamed into
        /// the browser, doing nothing if the resource is missing; any other path is treated as a
        /// web address. Subscribing to BrowserNavigating here is what routes later link clicks to
        /// AdClicked.
        /// </summary>
        public void ShowAds(string path) {
            if (!_adsOn) {
                AddWebBrowser();
                //Navigate to an embedded resource
                if (path.StartsWith("pack://", StringComparison.InvariantCultureIgnoreCase)) {
                    var res = Application.GetResourceStream(new Uri(path));
                    if (res != null)
                        _webBrowser.NavigateToStream(res.Stream);
                }
                    //Try to navigate to an online resource
                else
                    _webBrowser.Navigate(new Uri(path));

                BrowserNavigating += OnBrowserNavigating;
                _adsOn = true;
            }
        }

        /// <summary>
        /// Passes on only the target address; the navigation itself is already cancelled in
        /// WebBrowserOnNavigating.
        /// </summary>
        private void OnBrowserNavigating(object sender, NavigatingCancelEventArgs navigatingCancelEventArgs) {
            if (AdClicked != null) {
                AdClicked(this, navigatingCancelEventArgs.Uri.AbsoluteUri);
            }
        }

        private bool _adsOn = false;

        public void HideAds() {
            if (_adsOn) {
                RemoveWebBrowser();
                _adsOn = false;
            }
        }

        public event AdsAdClickedEventHandler AdClicked;

        private WebBrowserHostUIHandler _wbHandler;

        /// <summary>
        /// Creates a fresh browser every time ads are shown. The host UI handler disables the
        /// context menu, and LoadCompleted arms the navigation interception after the first page.
        /// </summary>
        public void AddWebBrowser() {
            _webBrowser = new WebBrowser();

            _wbHandler = new WebBrowserHostUIHandler(_webBrowser) {IsWebBrowserContextMenuEnabled = false};
            _webBrowser.LoadCompleted += WebBrowserOnLoadCompleted;

            borderWebBrowser.Child = _webBrowser;
        }

        /// <summary>
        /// Detaching the child, the UI handler and both event handlers lets the next AddWebBrowser
        /// start clean. Resetting the flag makes the next browser's first load arm interception
        /// again.
        /// </summary>
        public void RemoveWebBrowser() {
            borderWebBrowser.Child = null; // workaround for redirecting webbrowser error
            _wbHandler.Detach();
            _webBrowser.LoadCompleted -= WebBrowserOnLoadCompleted;
            _webBrowser.Navigating -= WebBrowserOnNavigating;
            _navigationRegirected = false;
        }

        private WebBrowser _webBrowser;
        private bool _navigationRegirected = false;
        /// <summary>
        /// A public delegate field rather than an event; ShowAds adds OnBrowserNavigating to it.
        /// </summary>
        public NavigatingCancelEventHandler BrowserNavigating;
        /// <summary>
        /// The Navigating hook is added only after the first page finishes loading, so the initial
        /// navigation is not cancelled. The flag is reset when the browser is removed, so this happens once per browser.
        /// </summary>
        private void WebBrowserOnLoadCompleted(object sender, NavigationEventArgs args) {
            if (_navigationRegirected) return;
            _navigationRegirected = true;
            _webBrowser.Navigating += WebBrowserOnNavigating;
        }

        /// <summary>
        /// Every navigation after the first load is cancelled, so the ad page never replaces its
        /// own content. Http and https targets open through Process.Start; other schemes are
        /// dropped. Cancel is set again after the callback so that a subscriber cannot re-enable
        /// navigation.
        /// </summary>
        void WebBrowserOnNavigating(object sender, NavigatingCancelEventArgs args) {
            args.Cancel = true;
            if (args.Uri.Scheme == Uri.UriSchemeHttp || args.Uri.Scheme == Uri.UriSchemeHttps)
                Process.Start(args.Uri.AbsoluteUri);
            if (BrowserNavigating != null) {
                BrowserNavigating(sender, args);
                args.Cancel = true;
            }
        }

        /// <summary>
        /// The sequential layout mirrors the native MONITORINFO, with cbSize set to the marshaled
        /// size of this class.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public class MONITORINFO {
            public int cbSize = Marshal.SizeOf(typeof(MONITORINFO));
            public RECT rcMonitor = new RECT();
            public RECT rcWork = new RECT();
            public int dwFlags = 0;
        }

        #region Nested type: MINMAXINFO
        /// <summary>
        /// Field order must match the native MINMAXINFO because PtrToStructure copies fields by
        /// position.
        /// </summary>
        public struct MINMAXINFO {
            public POINT ptReserved;
            public POINT ptMaxSize;
            public POINT ptMaxPosition;
            public POINT ptMinTrackSize;
            public POINT ptMaxTrackSize;
        }
        #endregion

        #region Nested type: POINT

        public struct POINT {
            public int x;
            public int y;

            public POINT(int x, int y) {
                this.x = x;
                this.y = y;
            }
        }

        #endregion

        #region Nested type: RECT
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT {
            /// <summary>
            /// An all-zero rectangle, which ToString prints in a shortened form.
            /// </summary>
            public static readonly RECT Empty = new RECT();

            public int left;
            public int top;
            public int right;
            public int bottom;


            /// <summary>
            /// Uses the absolute difference, so a rectangle whose right lies left of its left still
            /// reports a positive width.
            /// </summary>
            public int Width {
                get {
                    return Math.Abs(this.right - this.left);
                }
            }  // Width

            public int Height {
                get {
                    return this.bottom - this.top;
                }
            }  // Height

            public RECT(int left, int top, int right, int bottom) {
                this.left = left;
                this.top = top;
                this.right = right;
                this.bottom = bottom;
            }  // RECT


            public RECT(RECT rcSrc) {
                this.left = rcSrc.left;
                this.top = rcSrc.top;
                this.right = rcSrc.right;
                this.bottom = rcSrc.bottom;
            }  // RECT


            /// <summary>
            /// A zero or negative extent counts as empty; for example, (10,10,10,20) is empty
            /// because left equals right.
            /// </summary>
            public bool IsEmpty {
                get {
                    return (left >= right) || (top >= bottom);
                }
            }  // IsEmpty

            public override string ToString() {
                if (this == RECT.Empty) {
                    return "RECT {Empty}";
                }
                return "RECT { left : " + this.left + " / top : " + this.top + " / right : " + this.right + " / bottom : " + this.bottom + " }";
            }  // ToString


            public override bool Equals(object obj) {
                if (!(obj is RECT)) {
                    return false;
                }
                return (this == (RECT)obj);
            }  // Equals

            /// <summary>
            /// Sums the field hashes, so equal rectangles hash equally as Equals requires; distinct
            /// rectangles with the same sum, such as (1,0,0,0) and (0,1,0,0), collide.
            /// </summary>
            public override int GetHashCode() {
                return left.GetHashCode() + top.GetHashCode() + right.GetHashCode() + bottom.GetHashCode();
            }  // GetHashCode


            /// <summary> Compare two RECT. Return true if the rectangle are equal, false otherwise</summary>
            public static bool operator ==(RECT rect1, RECT rect2) {
                return (rect1.left == rect2.left && rect1.top == rect2.top && rect1.right == rect2.right && rect1.bottom == rect2.bottom);
            }  // == operator

            /// <summary> Compare two RECT. Return false if the rectangle are equal, true otherwise</summary>
            public static bool operator !=(RECT rect1, RECT rect2) {
                return !(rect1 == rect2);
            }  // != operator
        }
        #endregion

        private IUnityContainer _container;

        /// <summary>
        /// Set by Unity property injection. By convention, a registration named after this class
        /// plus "ViewModel" becomes the DataContext. The two region controls are registered under
        /// their Regions names so other components can resolve and fill them.
        /// </summary>
        [Dependency]
        public IUnityContainer Container {
            set {
                this._container = value;
                if (value != null) {
                    var vmContractName = this.GetType().Name + "ViewModel";
                    if (value.IsRegistered<object>(vmContractName)) {
                        DataContext = value.Resolve<object>(vmContractName);
                    }

                    value.RegisterInstance<IHasContent>(Regions.CenterControl.ToString(), m_contentRegion);
                    value.RegisterInstance<IHasContent>(Regions.ButtonBar.ToString(), m_buttonsRegion);
                }
            }
        }

        /// <summary>
        /// Show the WPF window.
        /// </summary>
        void IShow.Show() {
            Show();
        }

        /// <summary>
        /// Top coordinate of the window in pixels.
        /// </summary>
        double IShow.Top {
            get { return Top; }
            set { Top = value; }
        }

        /// <summary>
        /// Left coordinate of the window in pixels.
        /// </summary>
        double IShow.Left {
            get { return Left; }
            set { Left = value; }
        }

        /// <summary>
        /// Hide the WPF window.
        /// </summary>
        void IShow.Hide() {
            Hide();
        }

        /// <summary>
        /// Show the WPF window as a dialog in the modal loop, returns nullable bool.
        /// </summary>
        bool? IShow.ShowDialog() {
            return this.ShowDialog();
        }

        object IHasDataContext.DataContext {
            get { return DataContext; }
            set { DataContext = value; }
        }

        /// <summary>
        /// Close the WPF window programmatically.
        /// </summary>
        void IShow.Close() {
            Close();
        }

        private void RestoreWindow(object sender, RoutedEventArgs e) {
            // Toggles between Normal and Maximized; from Minimized it goes to Normal.
            WindowState = WindowState == WindowState.Normal ? WindowState.Maximized : WindowState.Normal;
        }

        private void MinimizeWindow(object sender, RoutedEventArgs e) {
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Every state change re-applies the chrome, title sizes and restore glyph.
        /// </summary>
        private void OnStateChanged(object sender, EventArgs e) {
            SetupWindowStyle();
        }

        /// <summary>
        /// Shows an overlay view resolved by name. If a view model named viewName plus "ViewModel"
        /// is registered and implements ICanShow, its CanShow can veto the overlay; a view model of
        /// another type never blocks it. Blank or unregistered names do nothing, and the resolved
        /// view model is used only for this check.
        /// </summary>
        public void ShowNewFeature(string viewName) {
            if (string.IsNullOrWhiteSpace(viewName))
                return;
            if (_container.IsRegistered<object>(viewName)) {
                if (_container.IsRegistered<object>(viewName+"ViewModel")) {
                    var vm = _container.Resolve<object>(viewName+"ViewModel") as ICanShow;
                    if (vm != null) {
                        if (!vm.CanShow()) {
                            return;
                        }
                    }
                }
                NewFeatureBorder.Content = _container.Resolve<object>(viewName);
                NewFeatureBorder.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Clears the content so the resolved view is no longer referenced, then notifies
        /// listeners; the event is raised even if no overlay was showing.
        /// </summary>
        public void HideNewFeature() {
            NewFeatureBorder.Visibility = Visibility.Collapsed;
            NewFeatureBorder.Content = null;
            if(OnCloseNewFeature!=null)
            OnCloseNewFeature(this, EventArgs.Empty);
        }

        public event EventHandler OnCloseNewFeature;

        /// <summary>
        /// Uses the content's rendered size, which is known once the popup has opened. The popup is
        /// centered horizontally with a 17-pixel shift and lowered by half its height plus three
        /// quarters of the button height. For example, content 200 wide and 100 high with a 32-high
        /// button gives offsets of -83 and 74.
        /// </summary>
        private void OnHelpMenuPopupOpened(object sender, EventArgs e) {
            HelpMenuPopup.HorizontalOffset = -HelpMenuPopupContent.ActualWidth/2+17;
            HelpMenuPopup.VerticalOffset = HelpMenuPopupContent.ActualHeight/2+HelpButton.ActualHeight*3/4;
        }

        private void HelpMenuPopup_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            //Prevent closing a popup when clicking onto it
            e.Handled = true;
        }
    }
}
