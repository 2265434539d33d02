/*
 * Runs a WPF popup window that slides up from below the primary screen's working area, is pushed
 * topmost once rendered and can be dragged by its top strip. When AutoClose is set,
 * CloseAfterDelay waits until the window is at least half visible, the user is active and ten more
 * seconds pass; AnimatedClose then fades the window out and closes it. Mouse entry cancels both
 * pending stages through the two CancellationTokenSource fields, and leaving restarts the delay.
 * Delegates passed to TaskFactory.Start reach the window only through the dispatcher captured in
 * the constructor.
 */
using Microsoft.Practices.Unity;

using Dalrotia.PrivacyPal.Core.CommonUtils;
using Dalrotia.PrivacyPal.Infrastructure.Common;
using Dalrotia.PrivacyPal.Infrastructure.Exception;
using Dalrotia.PrivacyPal.UI.Common;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.PrivacyPal.Infrastructure.Presentation.ViewModel;

using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;

namespace Dalrotia.PrivacyPal.UI.Views.Windows
{
    /// <summary>
    /// Interaction logic for PopupDialog.xaml
    /// </summary>
    public partial class PopupDialog : Window, IShow, IHasDataContext, IHasOwner
    {
        #region Constructor

        public PopupDialog()
        {
            // CurrentDispatcher belongs to the constructing thread. The delegates later Invoke
            // through it because WPF window members may only be touched on that thread.
            _mainDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            ShowInTaskbar = false;
            InitializeComponent();
        }

        public void SetOwner(object owner)
        {
            // A non-Window owner, or null, leaves the window without an owner because the as cast
            // yields null.
            Owner = owner as Window;
        }

        #endregion

        #region Methods

        private void OnContentRendered(object sender, EventArgs e)
        {
            try
            {
                // Runs after the first render, when the HWND exists. Any failure is logged rather
                // than propagated, so the popup still shows.
                WinApi32Window.ShowWindowTopMost(new WindowInteropHelper(this).Handle);
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Application, "Window activation failed: " + ex.Message);
            }
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                var point = e.GetPosition(this);
                // Only left-button presses within the top 34 DIPs start DragMove, so clicks on the
                // rest of the content are unaffected.
                if (point.Y < DragZoneHeight)
                {
                    DragMove();
                }
            }
        }
        #endregion

        #region IShow
        /// <summary>
        /// The IShow members forward to the Window's own methods and to its Top and Left, so
        /// callers can drive the popup through the interface alone.
        /// </summary>
        void IShow.Show()
        {
            this.Show();
        }

        void IShow.Hide()
        {
            this.Hide();
        }

        bool? IShow.ShowDialog()
        {
            return this.ShowDialog();
        }

        void IShow.Close()
        {
            this.Close();
        }

        double IShow.Top
        {
            get
            {
                return Top;
            }

            set
            {
                Top = value;
            }
        }

        double IShow.Left
        {
            get
            {
                return Left;
            }

            set
            {
                Left = value;
            }
        }

        /// <summary>
        /// Unity property injection calls this setter when the container builds the window. The
        /// setter resolves the object registered under the name "PopupDialogViewModel" and makes it
        /// the DataContext.
        /// </summary>
        [Dependency]
        public IUnityContainer Container
        {
            set
            {
                DataContext = value.Resolve<object>("PopupDialogViewModel");
            }
        }

        object IHasDataContext.DataContext
        {
            get
            {
                return ((Window)this).DataContext;
            }
            set
            {
                DataContext = value;
            }
        }

        private readonly System.Windows.Threading.Dispatcher _mainDispatcher;
        private CancellationTokenSource _closingTokenSource;
        private CancellationTokenSource _delayTokenSource;
        private static readonly TimeSpan SlidingDuration = TimeSpan.FromSeconds(0.5);
        /// <summary>
        /// Serves both as the fade animation length and as AnimatedClose's wait, so Close runs when
        /// the fade reaches zero.
        /// </summary>
        private static readonly TimeSpan FadingDuration = TimeSpan.FromSeconds(3);
        /// <summary>
        /// Height in DIPs of the strip at the top that acts as a drag handle.
        /// </summary>
        private const double DragZoneHeight = 34;
        #endregion

        #region IsUserInactive
        [DllImport("user32.dll")]
        private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);

        private struct LASTINPUTINFO
        {
            [MarshalAs(UnmanagedType.U4)] public UInt32 cbSize;

            [MarshalAs(UnmanagedType.U4)] public UInt32 dwTime;

            public static readonly int SizeOf = Marshal.SizeOf(typeof(LASTINPUTINFO));
        }

        /// <summary>
        /// Returns the milliseconds since the last keyboard or mouse input, or 0 if
        /// GetLastInputInfo fails.
        /// </summary>
        private static UInt32 GetLastInputTime()
        {
            UInt32 idleTime = 0;
            LASTINPUTINFO lastInputInfo = new LASTINPUTINFO();
            // cbSize must hold the struct size before the call, as GetLastInputInfo requires.
            lastInputInfo.cbSize = (UInt32)Marshal.SizeOf(lastInputInfo);
            lastInputInfo.dwTime = 0;

            UInt32 envTicks = (UInt32)Environment.TickCount;

            if (GetLastInputInfo(ref lastInputInfo))
            {
                UInt32 lastInputTick = lastInputInfo.dwTime;

                // Casting TickCount to UInt32 gives the same 32-bit count as dwTime, even once
                // TickCount turns negative. Unsigned subtraction stays correct across the wrap: 5
                // after wrapping minus a last input of 4294967290 gives 11 ms.
                idleTime = envTicks - lastInputTick;
            }

            return ((idleTime > 0) ? (idleTime) : 0);
        }


        /// <summary>
        /// Reads the lock state of a Terminal Services session from the WTSSessionInfoEx level 1
        /// data. A failed query or any level other than 1 gives Unknown.
        /// </summary>
        private static class SessionInfo
        {
            public enum LockState
            {
                Unknown = 0,
                Locked = 1,
                Unlocked = 2
            };

            private enum WTS_TYPE_CLASS
            {
                WTSTypeProcessInfoLevel0,
                WTSTypeProcessInfoLevel1,
                WTSTypeSessionInfoLevel1,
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
            /// Only the leading fields up to SessionFlags are declared, so PtrToStructure reads
            /// just that prefix of the returned buffer.
            /// </summary>
            private struct WTSINFOEX
            {
                public uint Level;
                public uint Reserved;
                public WTSINFOEX_LEVEL Data;
            }

            private struct WTSINFOEX_LEVEL
            {
                public WTSINFOEX_LEVEL1 WTSInfoExLevel1;
            }

            private struct WTSINFOEX_LEVEL1
            {
                public uint SessionId;
                public WTS_CONNECTSTATE_CLASS SessionState;
                public Int32 SessionFlags;
            }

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

            [DllImport("wtsapi32.dll")]
            private static extern int WTSQuerySessionInformation(IntPtr hServer, [MarshalAs(UnmanagedType.U4)] uint SessionId,
                                                                 [MarshalAs(UnmanagedType.U4)] WTS_INFO_CLASS WTSInfoClass,
                                                                 out IntPtr ppBuffer, [MarshalAs(UnmanagedType.U4)] out uint pBytesReturned);

            [DllImport("wtsapi32.dll")]
            private static extern void WTSFreeMemoryEx(WTS_TYPE_CLASS WTSTypeClass, IntPtr pMemory, uint NumberOfEntries);

            [DllImport("wtsapi32.dll")]
            private static extern void WTSFreeMemory(IntPtr pMemory);

            private static readonly IntPtr WTS_CURRENT_SERVER = IntPtr.Zero;

            private const int WTS_SESSIONSTATE_LOCK = 0;
            private const int WTS_SESSIONSTATE_UNLOCK = 1;
            private const int FALSE = 0;
            /// <summary>
            /// Set once by the static constructor; it is true only for Windows NT 6.1, which is
            /// Windows 7.
            /// </summary>
            private static bool _is_win7 = false;

            static SessionInfo()
            {
                OperatingSystem os_info = Environment.OSVersion;
                _is_win7 = (os_info.Platform == PlatformID.Win32NT && os_info.Version.Major == 6 &&
                            os_info.Version.Minor == 1);
            }

            public static LockState GetSessionLockState(uint session_id)
            {
                IntPtr ppBuffer;
                uint byte_count;

                // The native call returns 0 on failure, which is compared here against FALSE.
                if (WTSQuerySessionInformation(WTS_CURRENT_SERVER, session_id, WTS_INFO_CLASS.WTSSessionInfoEx, out ppBuffer,
                                               out byte_count) == FALSE) return LockState.Unknown;

                WTSINFOEX info = (WTSINFOEX)Marshal.PtrToStructure(ppBuffer, typeof(WTSINFOEX));

                if (info.Level != 1) return LockState.Unknown;

                // The flags come from the managed copy made by PtrToStructure, so the native
                // buffer can be released next.
                int session_flags = info.Data.WTSInfoExLevel1.SessionFlags;

                WTSFreeMemory(ppBuffer);

                // win7 != win8
                if (_is_win7)
                {
                    // On Windows 7 the two flag values have the opposite meaning, so 0 maps to
                    // Unlocked and 1 maps to Locked here.
                    switch (session_flags)
                    {
                        case WTS_SESSIONSTATE_LOCK:
                            return LockState.Unlocked;
                        case WTS_SESSIONSTATE_UNLOCK:
                            return LockState.Locked;
                        default:
                            return LockState.Unknown;
                    }
                }
                // Windows 8 or more recent version
                else
                {
                    switch (session_flags)
                    {
                        case WTS_SESSIONSTATE_LOCK:
                            return LockState.Locked;
                        case WTS_SESSIONSTATE_UNLOCK:
                            return LockState.Unlocked;
                        default:
                            return LockState.Unknown;
                    }
                }
            }
        }

        private static bool IsUserInactive()
        {
            // A locked session counts as inactive whatever the input timer says. Unknown falls
            // through to the idle check.
            if (SessionInfo.GetSessionLockState((uint)GlobalFunctions.DetectCurrentUserSessionId()) == SessionInfo.LockState.Locked)
            {
                return true;
            }
            // The user counts as inactive after one minute without keyboard or mouse input.
            if (GetLastInputTime() > 60000)
                return true;
            return false;
        }

        #endregion

        #region Size helper

        /// <summary>
        /// NOSIZE makes SetWindowPos ignore cx and cy, and NOZORDER makes it ignore
        /// hWndInsertAfter, so only the position changes. NOACTIVATE leaves focus where it is.
        /// </summary>
        private const Int32 SWP_NOSIZE = 0x0001;
        private const Int32 SWP_NOZORDER = 0x0004;
        private const Int32 SWP_NOACTIVATE = 0x0010;
        private const Int32 SWP_SHOWWINDOW = 0x0040;

        [DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr SetWindowPos(IntPtr hWnd, Int32 hWndInsertAfter, Int32 x, Int32 y, Int32 cx, Int32 cy, Int32 wFlags);

        /// <summary>
        /// Returns the primary display's scale relative to 96 DPI, using the larger of the two
        /// axes; for example, 144 DPI gives 1.5.
        /// </summary>
        private double GetScreenScaling()
        {
            using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
            {
                double dpi = Math.Max(graphics.DpiX, graphics.DpiY);
                return dpi > 0 ? dpi / 96 : 96;
            }
        }
        #endregion

        /// <summary>
        /// When true, showing the popup and each mouse leave start the countdown to the fade-out.
        /// When false, mouse entry and leave do nothing.
        /// </summary>
        public bool AutoClose { get; set; }

        /// <summary>
        /// Places the window with its top on the bottom edge of the primary screen's working area,
        /// measured in DIPs, and animates Top upward by Height.
        /// </summary>
        public void AnimatedShow()
        {
            var screen = System.Windows.Forms.Screen.PrimaryScreen;
            double workingScale = GetScreenScaling();
            // Taking the smaller of working area and full bounds, then dividing by the scale,
            // converts device pixels to WPF DIPs.
            double workingWidth = Math.Min(screen.WorkingArea.Width, screen.Bounds.Width) / workingScale;
            double workingHeight = Math.Min(screen.WorkingArea.Height, screen.Bounds.Height) / workingScale;
            // Example: a 1920×1040 working area at scale 1.5 gives 1280×693.33 DIPs. A 300-wide
            // window then gets Left 980 and Top 693.33, starting out of view.
            Left = workingWidth - Width;
            Top = workingHeight;
            Log.Info(LogModule.UI, String.Format("AnimatedShow: Left={0}; Top={1}; ScreenWidth={2}; ScreenHeight={3}; Width={4}; Height={5}; BoundsWidth={6}; BoundsHeight={7}; workingWidth={8}; workingHeight={9}; workingScale={10}",
                Left, Top, screen.WorkingArea.Width, screen.WorkingArea.Height, Width, Height, screen.Bounds.Width, screen.Bounds.Height, workingWidth, workingHeight, workingScale), false);
            // Show must come before the animation, so the window exists on screen while it slides.
            Show();

            // QuarticEase out starts fast and settles after 0.5 s at Top − Height, so the window's
            // bottom edge ends on the working area's bottom.
            var slideAnimation = new DoubleAnimation
            {
                From = Top,
                To = Top - Height,
                Duration = new Duration(SlidingDuration),
                EasingFunction = new QuarticEase { EasingMode = EasingMode.EaseOut }
            };
            BeginAnimation(TopProperty, slideAnimation);

            // About a second later, after the 0.5 s slide has finished, the final position is
            // applied again in device pixels through SetWindowPos. With Height 200 in the example
            // above, y is (693.33 − 200) × 1.5 = 740.
            TaskFactory.Start("PostAnimatedShow", () =>
            {
                Thread.Sleep(1000);
                _mainDispatcher.Invoke(new Action(() =>
                {
                    IntPtr handle = new WindowInteropHelper(this).Handle;
                    // A zero handle means the window has no native counterpart, so there is
                    // nothing to move.
                    if (handle == IntPtr.Zero)
                    {
                        return;
                    }
                    SetWindowPos(handle, 0, Convert.ToInt32(Left * workingScale), Convert.ToInt32((workingHeight - Height) * workingScale), 0, 0,
                                 SWP_NOSIZE | SWP_NOZORDER | SWP_NOACTIVATE | SWP_SHOWWINDOW);
                }));
            }, null);

            // Without AutoClose, no countdown starts and the popup stays open.
            if (AutoClose)
            {
                CloseAfterDelay();
            }
        }

        /// <summary>
        /// Fades Opacity from 1 to 0 over FadingDuration, then closes the window unless the closing
        /// source is cancelled in the meantime.
        /// </summary>
        public void AnimatedClose()
        {
            var fadeAnimation = new DoubleAnimation
            {
                From = 1,
                To = 0,
                Duration = new Duration(FadingDuration)
            };
            BeginAnimation(OpacityProperty, fadeAnimation);

            _closingTokenSource = new CancellationTokenSource();
            TaskFactory.Start("CloseBootTimePopup", () =>
            {
                // WaitOne returns true only when the token is cancelled before the timeout. The
                // animation is then removed, because an animated value overrides a local one, and
                // Opacity is reset to 1 so the window is fully visible again.
                if (_closingTokenSource.Token.WaitHandle.WaitOne(FadingDuration))
                {
                    _mainDispatcher.Invoke(new Action(() =>
                    {
                        BeginAnimation(OpacityProperty, null);
                        Opacity = 1;
                    }));
                    return;
                }
                // The wait timed out without cancellation, so the fade has finished and the window
                // is closed on the UI thread.
                _mainDispatcher.Invoke(new Action(Close));
            }, _closingTokenSource.Token, null);
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            if (!AutoClose)
            {
                return;
            }
            // Cancelling the closing source stops a fade in progress. Setting the fields to null
            // lets the delay loop see null and stop at its next check.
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
            // Each leave starts a fresh delay, so the countdown begins again after every hover.
            CloseAfterDelay();
        }
        /// <summary>
        /// Runs three waits in turn and then calls AnimatedClose. It waits until the window is at
        /// least half above the working area's bottom, then while the user is inactive, then 10 s
        /// more. Each wait stops quietly if the source is cancelled or set to null.
        /// </summary>
        private void CloseAfterDelay()
        {
            var screen = System.Windows.Forms.Screen.PrimaryScreen;
            double workingScale = GetScreenScaling();
            double workingHeight = Math.Min(screen.WorkingArea.Height, screen.Bounds.Height) / workingScale;
            // Example: workingHeight 693.33 and Height 200 give a border of 593.33, so the first
            // loop ends once Top is at most 593.33.
            double visibilityBorder = workingHeight - Height / 2;
            // Starting top at workingHeight means one wait and a fresh read of Top from the UI
            // thread come first.
            double top = workingHeight;
            Log.Info(LogModule.UI, String.Format("CloseAfterDelay: Border={0}; ScreenHeight={1}; Height={2}; top={3}; BoundsHeight={4}; Top={5}; workingHeight={6}; workingScale={7}",
                visibilityBorder, screen.WorkingArea.Height, Height, top, screen.Bounds.Height, Top, workingHeight, workingScale), false);

            _delayTokenSource = new CancellationTokenSource();
            TaskFactory.Start("DelayHideBootTimePopup", () =>
            {
                try
                {
                    while (top > visibilityBorder)
                    {
                        if (_delayTokenSource == null || _delayTokenSource.Token.WaitHandle.WaitOne(1000))
                        {
                            return;
                        }
                        _mainDispatcher.Invoke(new Action(() =>
                        {
                            top = Top;
                        }));
                    }

                    // The check repeats every second for as long as the session is locked or idle.
                    while (IsUserInactive())
                    {
                        if (_delayTokenSource == null || _delayTokenSource.Token.WaitHandle.WaitOne(1000))
                        {
                            return;
                        }
                    }

                    // With an active user, the fade therefore starts at the earliest about 11 s
                    // after this method is called: one 1 s poll plus this 10 s wait.
                    if (_delayTokenSource == null || _delayTokenSource.Token.WaitHandle.WaitOne(10000))
                    {
                        return;
                    }

                    _mainDispatcher.Invoke(new Action(AnimatedClose));
                }
                catch (Exception ex)
                {
                    // Any exception inside the delegate is logged, and the popup is left open.
                    Log.Error(LogModule.Application, "DelayHideBootTimePopup failed: " + ex.Message);
                }
            }, _delayTokenSource.Token, null);
        }
    }
}
