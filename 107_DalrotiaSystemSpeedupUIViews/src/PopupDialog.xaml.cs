/*
 * PopupDialog is a notification window. The popup type passed in decides which of five embedded
 * views it shows, and its DataContext comes from a view model that the Unity container resolves by
 * name. AnimatedShow places the window just below the primary screen's working area, slides it up,
 * and a second later pins the native window at the slide's end with SetWindowPos. When AutoClose
 * is on, CloseAfterDelay runs a background task that waits for the slide, waits out user
 * inactivity, waits ten more seconds and then starts AnimatedClose, whose three-second fade ends
 * in Close. Mouse entry cancels both pending waits and mouse exit starts the delay again, while
 * background tasks touch the window only through the dispatcher captured at construction.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Interop;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.ViewModels;
using Dalrotia.SystemSpeedup.UI.ViewModels.Popup;
using Dalrotia.SystemSpeedup.UI.ViewModels.Popup.BootTime;
using Dalrotia.SystemSpeedup.UI.ViewModels.Popup.LicenseExpired;
using Dalrotia.SystemSpeedup.UI.ViewModels.Popup.RestartCounter;
using Dalrotia.SystemSpeedup.UI.ViewModels.Popup.StartupGuard;
using Dalrotia.SystemSpeedup.UI.Styles.Windows;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;
using System.Windows.Controls;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.UI.Common.ViewModels;
using Dalrotia.Speedup.UI.ViewModels.Popup.Issues;

namespace Dalrotia.SystemSpeedup.UI.Views
{
    /// <summary> Interaction logic for PopupDialog.xaml </summary>
    public partial class PopupDialog : IShow, IHasDataContext, IHasOwner
    {
        /// <summary>
        /// Captured on the constructing thread, so the background tasks below can marshal every
        /// window access back to it through Invoke.
        /// </summary>
        private System.Windows.Threading.Dispatcher _mainDispatcher;
        private PopupDialogType _popupType;

        /// <summary>
        /// The slide-in takes half a second. FadingDuration is both the fade length and how long
        /// AnimatedClose waits before closing.
        /// </summary>
        private static readonly TimeSpan SlidingDuration = TimeSpan.FromSeconds(0.5);
        private static readonly TimeSpan FadingDuration = TimeSpan.FromSeconds(3.0);
        /// <summary>
        /// AnimatedClose sets _closingTokenSource and CloseAfterDelay sets _delayTokenSource.
        /// OnMouseEnter cancels and clears both, which is how a hover interrupts either wait.
        /// </summary>
        private CancellationTokenSource _closingTokenSource;
        private CancellationTokenSource _delayTokenSource;

        /// <summary> ctor </summary>
        public PopupDialog()
        {
            // These run before InitializeComponent, so values given in the markup are applied
            // afterwards and win.
            Radius = new CornerRadius(0);
            ResizePossible = false;
            ShowInTaskbar = false;
            WindowMargin = new Thickness(0);
            // Only the height follows the content. Width is not sized to content, and AnimatedShow
            // uses it as set to align the right edge.
            SizeToContent = SizeToContent.Height;

            _mainDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            InitializeComponent();
        }

        /// <summary> parameterized ctor </summary>
        public PopupDialog(PopupDialogType popupType)
            :
        this()
        {
            // The Container setter resolves the view model by the window this type names. For
            // example, SystemBootTime resolves "BootTimeWindowViewModel".
            _popupType = popupType;
            // Each case makes one embedded view visible. A type with no case leaves the views as
            // the markup sets them.
            switch (_popupType)
            {
                case PopupDialogType.BootTimePopup: case PopupDialogType.BootTime: case PopupDialogType.SystemBootTime:
                    BootTimeView.Visibility = Visibility.Visible;
                    break;

                case PopupDialogType.StartupGuardPopup: case PopupDialogType.StartupGuard:
                    StartupGuardView.Visibility = Visibility.Visible;
                    break;

                case PopupDialogType.JunkAndIssuesPopup: case PopupDialogType.SystemIssues:
                    JunkAndIssuesView.Visibility = Visibility.Visible;
                    break;

                case PopupDialogType.RestartsCounterPopup: case PopupDialogType.Restarts:
                    RestartsView.Visibility = Visibility.Visible;
                    // FindResource throws if the key is missing, and the as-cast yields null if
                    // the resource is not a Style.
                    btnAction.Style = FindResource("TransparentOptimizerButton") as Style;
                    btnAction.FontSize = 16.0;
                    btnAction.Padding = new Thickness(0.0, 2.0, 0.0, 0.0);
                    break;
                case PopupDialogType.LicenseExpiredPopup: case PopupDialogType.LicenseExpired:
                    LicenseExpiredView.Visibility = Visibility.Visible;
                    // The license-expired variant gets a fixed first row of 194 device-independent
                    // units.
                    gridMain.RowDefinitions[0].Height = new GridLength(194);
                    break;
            }
        }

        /// <summary>
        /// GetLastInputInfo feeds the idle check, and SetWindowPos does the final placement in
        /// AnimatedShow.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetLastInputInfo")] private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);

        [DllImport("user32.dll", EntryPoint = "SetWindowPos")] private static extern IntPtr SetWindowPos(IntPtr hWnd, int hWndInsertAfter, int x, int y, int cx, int cy, int wFlags);

        /// <summary>
        /// Returns milliseconds since the session's last keyboard or mouse input, or 0 when the
        /// call fails. Both counts are 32-bit unsigned, and in the default unchecked context the
        /// subtraction survives the tick counter wrapping. For example, envTicks 5 and
        /// lastInputTick 4294967290 give 11.
        /// </summary>
        private static uint GetLastInputTime()
        {
            uint idleTime = 0;
            LASTINPUTINFO lastInputInfo = new LASTINPUTINFO();
            // GetLastInputInfo requires cbSize to hold the structure size before the call.
            lastInputInfo.cbSize = (uint) Marshal.SizeOf(lastInputInfo);
            lastInputInfo.dwTime = 0;

            uint envTicks = (uint) Environment.TickCount;

            if (GetLastInputInfo(ref lastInputInfo))
            {
                uint lastInputTick = lastInputInfo.dwTime;

                idleTime = envTicks - lastInputTick;
            }

            return ((idleTime > 0) ? idleTime : 0);
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct LASTINPUTINFO
        {
            [MarshalAs(UnmanagedType.U4)] public UInt32 cbSize;
            [MarshalAs(UnmanagedType.U4)] public UInt32 dwTime;
            public static readonly int SizeOf = Marshal.SizeOf(typeof(LASTINPUTINFO));
        }

        #region IShow Members

        /// <summary>
        /// These explicit interface members forward to the inherited Window members.
        /// </summary>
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

        #endregion

        #region IHasDataContext Members

        object IHasDataContext.DataContext
        {
            get { return DataContext; }
            set { DataContext = value; }
        }

        #endregion

        [Dependency]
        public IUnityContainer Container
        {
            // Any other type uses its enum name, so Restarts resolves "RestartsWindowViewModel".
            // Because the name comes from _popupType, injection must come after the parameterized
            // constructor. After the parameterless constructor, the field keeps its default value.
            set { DataContext = value.Resolve<object>((_popupType == PopupDialogType.SystemBootTime ? "BootTime" : _popupType == PopupDialogType.SystemIssues ? "Issues" : _popupType.ToString()) + "WindowViewModel"); }
        }

        public void SetOwner(object owner)
        {
            // An owner that is not a Window yields null, which leaves the popup unowned.
            Owner = owner as Window;
        }

        /// <summary> get/ set whether the popup should close automatically </summary>
        public bool AutoClose { get; set; }

        /// <summary>
        /// Takes the larger of the desktop context's horizontal and vertical DPI and divides it by
        /// 96. For example, 144 DPI gives 1.5, and physical pixels divided by that become WPF
        /// device-independent units.
        /// </summary>
        private double GetScreenScaling()
        {
            using (var graphics = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
            {
                double dpi = Math.Max(graphics.DpiX, graphics.DpiY);
                return (dpi > 0.0) ? (dpi / 96) : 96;
            }
        }

        /// <summary> show the popup animated </summary>
        public void AnimatedShow()
        {
            #region slide-in animation

            double workingScale = GetScreenScaling();
            // Screen reports physical pixels, and dividing by the scale converts them to units.
            // Taking the smaller of the working area and the full bounds gives the working area.
            // For example, a 1920x1040 working area at scale 1.25 gives 1536 by 832.
            double workingWidth = Math.Min(Screen.PrimaryScreen.WorkingArea.Width, Screen.PrimaryScreen.Bounds.Width) / workingScale;
            double workingHeight = Math.Min(Screen.PrimaryScreen.WorkingArea.Height, Screen.PrimaryScreen.Bounds.Height) / workingScale;

            // The right edge sits flush with the working area and the top sits at its bottom edge,
            // so the window starts just below the working area and slides up from there.
            Left = workingWidth - Width;
            Top = workingHeight;

            Log.Info(LogModule.Speedup_UI, $"AnimatedShow: Left={Left}; Top={Top}; ScreenWidth={Screen.PrimaryScreen.WorkingArea.Width}; ScreenHeight={Screen.PrimaryScreen.WorkingArea.Height}; Width={Width}; Height={Height}; BoundsWidth={Screen.PrimaryScreen.Bounds.Width}; BoundsHeight={Screen.PrimaryScreen.Bounds.Height}; workingWidth={workingWidth}; workingHeight={workingHeight}; workingScale={workingScale}");

            Show();

            // Moves Top up by the window's height and decelerates at the end. For example,
            // workingHeight 832 and Height 200 end at Top 632.
            var animationUp = new DoubleAnimation
            {
                From = Top,
                To = Top - Height,
                Duration = new Duration(SlidingDuration),
                EasingFunction = new QuarticEase {EasingMode = EasingMode.EaseOut}
            };

            // While the animation holds TopProperty, reading Top returns the animated value, and
            // CloseAfterDelay polls that value.
            BeginAnimation(TopProperty, animationUp);

            // One second later, after the half-second slide has finished, the native window is
            // moved to the slide's end position in physical pixels, with cx and cy passed as 0.
            // The handle check skips the move if no native handle exists.
            TaskFactory.Start("PostAnimatedShow", () =>
            {
                Thread.Sleep(1000);
                _mainDispatcher.Invoke(() =>
                {
                    var windowHandle = new WindowInteropHelper(this).Handle;
                    if (windowHandle == IntPtr.Zero)
                    {
                        return;
                    }

                    // Scales back to physical pixels. For example, Left 1336 and Top 632 at scale
                    // 1.25 become x 1670 and y 790.
                    SetWindowPos(windowHandle, 0, Convert.ToInt32(Left * workingScale), Convert.ToInt32((workingHeight - Height) * workingScale), 0, 0, 85);
                });
            });
            #endregion

            // The auto-close delay starts while Top is still moving, so its first phase sees the
            // slide in progress.
            if (AutoClose)
            {
                CloseAfterDelay();
            }
        }

        /// <summary> animated close of the popup </summary>
        public void AnimatedClose()
        {
            // Fades opacity from 1 to 0 while a background task waits the same three seconds on
            // the cancellation handle.
            var animationDown = new DoubleAnimation
            {
                From = 1,
                To = 0,
                Duration = new Duration(FadingDuration),
            };

            BeginAnimation(OpacityProperty, animationDown);
            _closingTokenSource = new CancellationTokenSource();
            TaskFactory.Start("CloseBootTimePopup", () =>
            {
                // WaitOne returns true only if the token is cancelled within FadingDuration, as
                // OnMouseEnter does. In that case the popup returns to full opacity instead of
                // closing. A timeout means the fade has finished, so the window closes on the UI
                // thread.
                if (_closingTokenSource.Token.WaitHandle.WaitOne(FadingDuration))
                {
                    _mainDispatcher.Invoke(() =>
                    {
                        // Passing null removes the fade. Without this, the animated value would
                        // still override the local Opacity set next.
                        BeginAnimation(OpacityProperty, null);
                        Opacity = 1.0;
                    });
                }
                else
                {
                    _mainDispatcher.Invoke(Close);
                }
            }, _closingTokenSource.Token);
        }


        protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
        {
            // Hovering changes nothing for popups that do not auto-close.
            if (!AutoClose)
            {
                return;
            }

            // Cancelling signals the tasks' wait handles, so a running fade is reversed and a
            // pending delay returns. Clearing the fields also makes the delay loop's null checks
            // stop it.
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

        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
        {
            if (!AutoClose)
            {
                return;
            }

            // Starts a fresh delay, so the idle check and the ten-second wait run again in full
            // after every hover.
            CloseAfterDelay();
        }

        private void CloseAfterDelay()
        {
            double workingScale = GetScreenScaling();
            double workingHeight = Math.Min(Screen.PrimaryScreen.WorkingArea.Height, Screen.PrimaryScreen.Bounds.Height) / workingScale;

            // The slide counts as done once Top reaches this border, half the window's height
            // above the bottom edge. For example, workingHeight 832 and Height 200 give 732.
            double visibilityBorder = workingHeight - (Height / 2.0);
            double top = workingHeight;

            Log.Info(LogModule.Speedup_UI, $"CloseAfterDelay: Border={visibilityBorder}; ScreenHeight={Screen.PrimaryScreen.WorkingArea.Height}; Height={Height}; top={top}; BoundsHeight={Screen.PrimaryScreen.Bounds.Height}; Top={Top}; workingHeight={workingHeight}; workingScale={workingScale}");

            _delayTokenSource = new CancellationTokenSource();
            TaskFactory.Start("DelayHideBootTimePopup", () =>
            {
                try
                {
                    // Phase one polls the animated Top from the UI thread once a second until the
                    // popup is at least half shown. Since top starts at workingHeight, this phase
                    // always waits at least one second.
                    while (top > visibilityBorder)
                    {
                        // Each wait ends the task early if the token is cancelled or OnMouseEnter
                        // has cleared the field.
                        if (_delayTokenSource == null || _delayTokenSource.Token.WaitHandle.WaitOne(1000))
                        {
                            return;
                        }

                        this._mainDispatcher.Invoke((Action) (() => { top = Top; }));
                    }

                    // Phase two waits in one-second steps while the session is locked or the user
                    // has been idle for over a minute, so an unattended popup stays up.
                    while (IsUserInactive())
                    {
                        if (_delayTokenSource == null || _delayTokenSource.Token.WaitHandle.WaitOne(1000))
                        {
                            return;
                        }
                    }

                    // Phase three keeps the popup fully visible for ten more seconds before the
                    // fade begins.
                    if (_delayTokenSource == null || _delayTokenSource.Token.WaitHandle.WaitOne(10000))
                    {
                        return;
                    }

                    // AnimatedClose starts a WPF animation, so it has to run on the UI thread.
                    _mainDispatcher.Invoke(AnimatedClose);
                }
                catch (Exception exception)
                {
                    // Any exception ends the wait and is only logged. The popup is then not closed
                    // by this task.
                    Log.Error(LogModule.Common, "DelayHideBootTimePopup failed: " + exception.Message);
                }
            }, _delayTokenSource.Token);
        }

        /// <summary>
        /// Pushes the window's native handle topmost through the helper. Any exception is logged
        /// and the window is left as it is.
        /// </summary>
        private void OnContentRendered(object sender, EventArgs e)
        {
            try
            {
                WinApi32Window.ShowWindowTopMost(new WindowInteropHelper(this).Handle);
            }
            catch (Exception exception)
            {
                Log.Error(LogModule.Common, "Window activation failed: " + exception.Message);
            }
        }

        /// <summary>
        /// Asks the Windows Terminal Services API whether a session is locked. The nested enums and
        /// structs mirror the native WTS types, so their member order and layout must match them.
        /// </summary>
        private static class SessionInfo
        {
            public enum LockState
            {
                Unknown,
                Locked,
                Unlocked
            }

            public enum WTS_CONNECTSTATE_CLASS
            {
                WTSActive,
                WTSConnected,
                WTSConnectQuery,
                WTSShadow,
                WTSDisconnected,
                WTSIdle,
                WTSListen,
                WTSReset,
                WTSDown,
                WTSInit
            }

            /// <summary>
            /// Keep the members in this order, because their implicit values are the native
            /// info-class numbers, and WTSSessionInfoEx is the class queried.
            /// </summary>
            private enum WTS_INFO_CLASS
            {
                WTSInitialProgram,
                WTSApplicationName,
                WTSWorkingDirectory,
                WTSOEMId,
                WTSSessionId,
                WTSUserName,
                WTSWinStationName,
                WTSDomainName,
                WTSConnectState,
                WTSClientBuildNumber,
                WTSClientName,
                WTSClientDirectory,
                WTSClientProductId,
                WTSClientHardwareId,
                WTSClientAddress,
                WTSClientDisplay,
                WTSClientProtocolType,
                WTSIdleTime,
                WTSLogonTime,
                WTSIncomingBytes,
                WTSOutgoingBytes,
                WTSIncomingFrames,
                WTSOutgoingFrames,
                WTSClientInfo,
                WTSSessionInfo,
                WTSSessionInfoEx,
                WTSConfigInfo,
                WTSValidationInfo,
                WTSSessionAddressV4,
                WTSIsRemoteSession
            }

            private enum WTS_TYPE_CLASS
            {
                WTSTypeProcessInfoLevel0,
                WTSTypeProcessInfoLevel1,
                WTSTypeSessionInfoLevel1
            }

            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
            private struct WTSINFOEX
            {
                public uint Level;
                public uint Reserved;
                public WTSINFOEX_LEVEL Data;
            }


            /// <summary>
            /// Explicit layout with a single member at offset 0 mirrors the native union, of which
            /// only the level-1 variant is declared here.
            /// </summary>
            [StructLayout(LayoutKind.Explicit)]
            private struct WTSINFOEX_LEVEL
            {
                [FieldOffset(0)] public WTSINFOEX_LEVEL1 WTSInfoExLevel1;
            }


            [StructLayout(LayoutKind.Sequential)]
            private struct WTSINFOEX_LEVEL1
            {
                public uint SessionId;
                public WTS_CONNECTSTATE_CLASS SessionState;
                public int SessionFlags;
            }

            #region P/Invoke

            private const int FALSE = 0;

            private static readonly IntPtr
                WTS_CURRENT_SERVER = IntPtr.Zero;

            private const int WTS_SESSIONSTATE_LOCK = 0x00000000;
            private const int WTS_SESSIONSTATE_UNLOCK = 0x00000001;

            /// <summary>
            /// Set once by the static constructor. It is true only for Windows NT 6.1, the version
            /// number Windows 7 reports.
            /// </summary>
            private static bool _is_win7;

            [DllImport("wtsapi32.dll", EntryPoint = "WTSQuerySessionInformation")]
            private static extern int WTSQuerySessionInformation(
                IntPtr hServer,
                [MarshalAs(UnmanagedType.U4)] uint SessionId,
                [MarshalAs(UnmanagedType.U4)] WTS_INFO_CLASS WTSInfoClass, out IntPtr ppBuffer,
                [MarshalAs(UnmanagedType.U4)] out uint pBytesReturned);

            [DllImport("wtsapi32.dll", EntryPoint = "WTSFreeMemoryEx")]
            private static extern void WTSFreeMemoryEx(
                WTS_TYPE_CLASS WTSTypeClass,
                IntPtr pMemory,
                [MarshalAs(UnmanagedType.U4)] uint NumberOfEntries);

            [DllImport("wtsapi32.dll", EntryPoint = "WTSFreeMemory")]
            private static extern void WTSFreeMemory(IntPtr pMemory);

            #endregion

            static SessionInfo()
            {
                var version = Environment.OSVersion;
                _is_win7 = (version.Platform == PlatformID.Win32NT && version.Version.Major == 6 && version.Version.Minor == 1);
            }

            /// <summary>
            /// Returns Unknown when the query fails, when the returned level is not 1, or when the
            /// flags are neither 0 nor 1. Otherwise it maps the flag to Locked or Unlocked, swapped
            /// on Windows 7.
            /// </summary>
            public static LockState GetSessionLockState(uint session_id)
            {
                IntPtr buffer;
                uint byte_count;

                if (WTSQuerySessionInformation(
                        WTS_CURRENT_SERVER,
                        session_id,
                        WTS_INFO_CLASS.WTSSessionInfoEx,
                        out buffer, out byte_count) == FALSE)
                {
                    return LockState.Unknown;
                }

                // Copies the native buffer into a managed struct so the flags can be read from it.
                var session_info = (WTSINFOEX)
                    Marshal.PtrToStructure(buffer, typeof(WTSINFOEX));

                if (session_info.Level != 1)
                {
                    return LockState.Unknown;
                }

                int flags = session_info.Data.WTSInfoExLevel1.SessionFlags;

                // The flags have already been copied into a local, so the native buffer can be
                // released before they are interpreted.
                WTSFreeMemory(buffer);

                // Windows 7 reports the lock flags inverted
                if (_is_win7) // For Win7
                {
                    switch (flags)
                    {
                        case WTS_SESSIONSTATE_LOCK: return LockState.Unlocked; // '0' means unlocked 
                        case WTS_SESSIONSTATE_UNLOCK: return LockState.Locked; // '1' means locked
                        default: return LockState.Unknown;
                    }
                }
                // All other Windows versions
                switch (flags)
                {
                    case WTS_SESSIONSTATE_LOCK: return LockState.Locked; // '0' means lock 
                    case WTS_SESSIONSTATE_UNLOCK: return LockState.Unlocked; // '1' means unlocked
                    default: return LockState.Unknown;
                }
            }
        }

        /// <summary>
        /// The user counts as inactive when the current session is locked or when more than 60,000
        /// ms have passed since the last input. An Unknown lock state falls through to the input
        /// check.
        /// </summary>
        private static bool IsUserInactive()
        {
            //asking the session state - if workstation is locked the user counts as inactive
            SessionInfo.LockState state = SessionInfo.GetSessionLockState((uint) GlobalFunctions.DetectCurrentUserSessionId());
            if (state == SessionInfo.LockState.Locked)
            {
                return true;
            }

            //time since the last user input
            return GetLastInputTime() > 60 * 1000;
        }
    }
}
