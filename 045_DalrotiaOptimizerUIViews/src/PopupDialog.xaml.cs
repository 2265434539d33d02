/*
 * Shows a borderless notification popup that slides up from just below the bottom right of the
 * primary screen's working area. A PopupDialogType selects which sub-view is visible, and the view
 * model is resolved from Unity by name. When AutoClose is set, a background task waits until the
 * popup is at least half in view and the user is active. It then keeps the popup up ten more
 * seconds before fading and closing it. Hovering cancels both the wait and the fade, and leaving
 * starts the cycle again. Background tasks share the token fields and send all window work back
 * through the dispatcher captured at construction.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.UI.Common;
using Dalrotia.Optimizer.UI.Styles.Windows;
using Microsoft.Practices.Unity;
using Rectangle = System.Windows.Shapes.Rectangle;
using Screen = System.Windows.Forms.Screen;

namespace Dalrotia.Optimizer.UI.Views
{
	public partial class PopupDialog : CustomWindow, IShow, IHasDataContext, IHasOwner
	{
		/// <summary>
		/// The slide-in takes half a second. AnimatedClose fades for three seconds and waits the
		/// same span before closing, so the close lands as the fade ends.
		/// </summary>
		private static readonly TimeSpan SlidingDuration = TimeSpan.FromSeconds(0.5);
		private static readonly  TimeSpan FadingDuration = TimeSpan.FromSeconds(3);

		/// <summary>
		/// Dispatcher of the thread that built the window. Background tasks go through it because
		/// window properties may only be touched on that thread.
		/// </summary>
		private readonly Dispatcher m_mainDispatcher;
		private readonly PopupDialogType m_popupType;

		/// <summary>
		/// Cancelled by OnMouseEnter to stop a pending fade-close, which restores full opacity
		/// instead of closing.
		/// </summary>
		private System.Threading.CancellationTokenSource _closingTokenSource;
		/// <summary>
		/// CloseAfterDelay's task reads this field at every wait, so OnMouseEnter cancelling it or
		/// setting it to null ends that task.
		/// </summary>
		private System.Threading.CancellationTokenSource _delayTokenSource;

		[DllImport("user32.dll")]
		private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);

		/// <summary>
		/// Returns the milliseconds since the last input as the tick count minus the input time.
		/// Unsigned subtraction keeps the result right across a tick-count wraparound. For example,
		/// tick 500000 and last input 430000 give 70000, above IsUserInactive's 60000 limit. A
		/// failed call yields 0, which counts as active.
		/// </summary>
		private static uint GetLastInputTime()
		{
			uint idleTime = 0;
			LASTINPUTINFO lastInputInfo = new LASTINPUTINFO();
			// The native call needs cbSize set to the structure size before it fills dwTime.
			lastInputInfo.cbSize = (uint)Marshal.SizeOf(lastInputInfo);
			lastInputInfo.dwTime = 0;
			var envTicks = (uint)Environment.TickCount;
			if (GetLastInputInfo(ref lastInputInfo))
			{
				var lastInputTicks = lastInputInfo.dwTime;
				idleTime = envTicks - lastInputTicks;
			}
			return ((idleTime > 0) ? (idleTime) : 0);
		}

		private struct LASTINPUTINFO
		{
			[MarshalAs(UnmanagedType.U4)] public UInt32 cbSize;
			[MarshalAs(UnmanagedType.U4)] public UInt32 dwTime;

			public static readonly int SizeOf = Marshal.SizeOf(typeof(LASTINPUTINFO));
		}

		[DllImport("user32.dll")]
		private static extern IntPtr SetWindowPos(IntPtr hWnd, int hWndInsertAfter, int x, int y, int cx, int cy, int wFlags);

		[Dependency]
		public IUnityContainer Container
		{
			// Unity property injection resolves the view model by name from the popup type; the popup app's managers
			// register each under its window's name, e.g. BootTime's as "BootTimeWindowViewModel".
			set
			{
				// BootTime, StartupGuard, Issues and Restarts map to their ...Window enum names,
				// and any other type uses its own name. ViewModel is then appended, so Restarts
				// resolves RestartsWindowViewModel and JunkAndIssues resolves
				// JunkAndIssuesViewModel. Unity injects this after construction, so m_popupType is
				// already set.
				DataContext = value.Resolve<object>((m_popupType switch
				{
					PopupDialogType.StartupGuard => nameof(PopupDialogType.StartupGuardWindow), PopupDialogType.Issues => nameof(PopupDialogType.IssuesWindow),
					PopupDialogType.Restarts => nameof(PopupDialogType.RestartsWindow), PopupDialogType.BootTime => nameof(PopupDialogType.BootTimeWindow),
					_ => m_popupType.ToString()
				}) + "ViewModel");
			}
		}

		public PopupDialog()
		{
			// A square-cornered, fixed-size window kept out of the taskbar, whose height follows
			// its content.
			Radius = new CornerRadius(0);
			ResizePossible = false;
			ShowInTaskbar = false;
			WindowMargin = new Thickness(0);
			SizeToContent = SizeToContent.Height;

			m_mainDispatcher = Dispatcher.CurrentDispatcher;

			InitializeComponent();
		}

		public PopupDialog(PopupDialogType popupType)
			: this()
		{
			m_popupType = popupType;

			// Each case reveals one sub-view from the XAML. Restarts also restyles the action
			// button, and LicenseExpired fixes the first grid row at 194 units. Types with no case
			// here reveal nothing in this switch.
			switch (m_popupType)
			{
				case PopupDialogType.BootTime:
					BootTimeView.Visibility = Visibility.Visible;
					break;

				case PopupDialogType.StartupGuard:
					StartupGuardView.Visibility = Visibility.Visible;
					break;

				case PopupDialogType.JunkAndIssues:
					JunkAndIssuesView.Visibility = Visibility.Visible;
					break;

				case PopupDialogType.Restarts:
					RestartsView.Visibility = Visibility.Visible;
					btnAction.Style = FindResource("TransparentOptimizerButton") as System.Windows.Style;
					btnAction.FontSize = 16;
					btnAction.Padding = new Thickness(0, 2, 0, 0);
					break;

				case PopupDialogType.LicenseExpired:
					LicenseExpiredView.Visibility = Visibility.Visible;
					gridMain.RowDefinitions[0].Height = new GridLength(194);
					break;
			}
		}

		public void SetOwner(object owner)
		{
			// Unlike the modal windows, a non-window owner is not rejected; it simply leaves Owner
			// null.
			Owner = owner as Window;
		}

		/// <summary>
		/// When true, AnimatedShow starts the hide cycle, and mouse enter and leave pause and
		/// restart it.
		/// </summary>
		public bool AutoClose {
			get; set;
		}

		/// <summary>
		/// Converts system DPI to a scale against the 96 DPI baseline, using the larger axis, so
		/// 144 DPI gives 1.5. Pixel screen sizes are divided by it to get WPF units, and WPF
		/// positions are multiplied by it for SetWindowPos.
		/// </summary>
		private double GetScreenScaling()
		{
			using (var g = Graphics.FromHwnd(IntPtr.Zero))
			{
				var tsc = Math.Max(g.DpiX, g.DpiY);
				return (tsc > 0) ? tsc/96 : 96;
			}
		}

		public void AnimatedShow()
		{
			var workingScale = GetScreenScaling();

			// Screen sizes are in physical pixels, so dividing by the scale gives WPF units. The
			// smaller of working area and bounds excludes the taskbar. For example, a working
			// height of 1040 pixels at scale 1.25 gives 832.
			var workingWidth = Math.Min(Screen.PrimaryScreen.WorkingArea.Width, Screen.PrimaryScreen.Bounds.Width)/workingScale;
			var workingHeight = Math.Min(Screen.PrimaryScreen.WorkingArea.Height, Screen.PrimaryScreen.Bounds.Height)/workingScale;

			// Places the popup flush with the right edge and just below the working area, so it
			// starts hidden and slides into view.
			Left = workingWidth - Width;
			Top = workingHeight;

			Log.Info(LogModule.Presentation,
				$"AnimatedShow: Left={Left}; Top={Top}; ScreenWidth={Screen.PrimaryScreen.WorkingArea.Width}; ScreenHeight={Screen.PrimaryScreen.WorkingArea.Height}; Width={Width}; Height={Height}; BoundsWidth={Screen.PrimaryScreen.Bounds.Width}; BoundsHeight={Screen.PrimaryScreen.Bounds.Height}; workingWidth={workingWidth}; workingHeight={workingHeight}; workingScale={workingScale}");

			Show();

			// Moves Top up by the full Height, decelerating at the end. For a 200-unit popup it
			// goes from 832 to 632.
			var animation = new DoubleAnimation
			{
				From = Top,
				To = Top - Height,
				Duration = new Duration(SlidingDuration),
				EasingFunction = new QuarticEase { EasingMode = EasingMode.EaseOut },
			};

			BeginAnimation(TopProperty, animation);

			// After a second, past the half-second slide, the final position is set again natively
			// in physical pixels. Left and workingHeight minus Height are each multiplied by the
			// scale, and the window is not resized, reordered or activated.
			TaskFactory.Start("PostAnimatedShow", () =>
			{
				Thread.Sleep(1000);
				m_mainDispatcher.Invoke(new Action(() =>
				{
					var hwnd = new WindowInteropHelper(this).Handle;
					// A zero handle means there is no native window to move.
					if (hwnd == IntPtr.Zero) return;

					const int SWP_NOSIZE = 0x0001;
					const int SWP_NOZORDER = 0x0004;
					const int SWP_NOACTIVATE = 0x0010;
					const int SWP_SHOWWINDOW = 0x0040;

					SetWindowPos(hwnd, 0, Convert.ToInt32(Left*workingScale),
						Convert.ToInt32((workingHeight - Height)*workingScale), 0, 0, SWP_NOSIZE | SWP_NOZORDER | SWP_NOACTIVATE | SWP_SHOWWINDOW);
				}));
			});

			if (AutoClose)
			{
				CloseAfterDelay();
			}
		}

		public void AnimatedClose()
		{
			// Fades opacity from 1 to 0 while a background task waits the same duration on a fresh
			// token. If OnMouseEnter cancels the token, the task restores full opacity and keeps
			// the window. Otherwise it closes the window on the UI thread.
			var fadeOutAnimation = new DoubleAnimation
			{
				From = 1,
				To = 0,
				Duration = new Duration(FadingDuration),
			};

			BeginAnimation(OpacityProperty, fadeOutAnimation);

			
			// Spanws a new task and wait for end of animation then close window if needed
			_closingTokenSource = new CancellationTokenSource();
			var closingToken = _closingTokenSource.Token;
			TaskFactory.Start("CloseBootTimePopup", () =>
			{
				var isCanceled = closingToken.WaitHandle.WaitOne(FadingDuration);

				if (isCanceled)
				{
					// Keep window open
					m_mainDispatcher.Invoke(new Action(() =>
					{
						// The animation must be cleared, or its held value keeps overriding the
						// local Opacity.
						BeginAnimation(OpacityProperty, null);
						Opacity = 1;
					}));
				}
				else
				{
					// Close window
					m_mainDispatcher.Invoke(new Action(Close));
				}
			}, closingToken);
		}

		protected override void OnMouseEnter(MouseEventArgs e)
		{
			// Hover only matters for popups that close themselves.
			if (!AutoClose)
				return;

			// If a closing is planned, we need to keep window open
			if (_closingTokenSource != null)
			{
				// Cancelling and nulling both sources stops the pending close and the delay task.
				// A later mouse leave creates new ones.
				_closingTokenSource.Cancel();
				_closingTokenSource = null;
			}

			// Stop the current closing delay if any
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

			CloseAfterDelay();
		}

		/// <summary>
		/// Wait the popup is displayed, then wait user is active again
		/// and display popup for a timeout (10s)
		/// </summary>
		private void CloseAfterDelay()
		{
			// The popup counts as shown once its Top rises above visibilityBorder, which sits half
			// its height above the bottom of the working area. With workingHeight 832 and Height
			// 200, the border is 732. top starts at the hidden position, so for any positive
			// Height the first loop waits at least once.
			var workingScale = GetScreenScaling();
			var workingHeight = Math.Min(Screen.PrimaryScreen.WorkingArea.Height, Screen.PrimaryScreen.Bounds.Height) / workingScale;
			var visibilityBorder = workingHeight - Height / 2;
			var top = workingHeight;

			Log.Info(LogModule.Presentation, $"CloseAfterDelay: Border={visibilityBorder}; ScreenHeight={Screen.PrimaryScreen.WorkingArea.Height}; Height={Height}; top={top}; BoundsHeight={Screen.PrimaryScreen.Bounds.Height}; Top={Top}; workingHeight={workingHeight}; workingScale={workingScale}");

			_delayTokenSource = new System.Threading.CancellationTokenSource();
			// Spawns a new task that waits, then closes the popup
			TaskFactory.Start("DelayHideBootTimePopup", () =>
			{
				try
				{
					var isCanceled = false;

					while (top > visibilityBorder)
					{
						// Polls once a second, reading Top on the UI thread, until the slide
						// passes the border. A cancelled or null source ends the task without
						// closing.
						isCanceled = _delayTokenSource == null || _delayTokenSource.Token.WaitHandle.WaitOne(1000);

						if (isCanceled)
						{
							return;
						}

						// Check current popup position
						m_mainDispatcher.Invoke(new Action(() => { top = Top; }));
					}

					// Then Wait user is active again
					while (IsUserInactive())
					{
						// Rechecks once a second while the session is locked or idle for over a
						// minute, so the ten-second display starts only after the user is back.
						isCanceled = _delayTokenSource == null || _delayTokenSource.Token.WaitHandle.WaitOne(1000);

						if (isCanceled)
						{
							return;
						}
					}

					// display the popup for 10s
					isCanceled = _delayTokenSource == null || _delayTokenSource.Token.WaitHandle.WaitOne(10000);

					if (isCanceled)
					{
						return;
					}

					// Then close window (animation)
					m_mainDispatcher.Invoke(new Action(AnimatedClose));
				}
				catch (Exception ex)
				{
					// Errors are logged rather than rethrown, and the popup then stays open.
					Log.Error(LogModule.Global, "DelayHideBootTimePopup failed: " + ex.Message);
				}
			}, _delayTokenSource.Token);
		}

		/// <summary>
		/// A locked session counts as inactive whatever the input time. Otherwise inactivity means
		/// more than 60000 ms, one minute, since the last input. An Unknown lock state falls
		/// through to the input check.
		/// </summary>
		private static bool IsUserInactive()
		{
			if (SessionInfo.GetSessionLockState((uint)GlobalFunctions.DetectCurrentUserSessionId())
				== SessionInfo.LockState.Locked)
			{
				return true;
			}

			return (GetLastInputTime() > 60000);
		}

		/// <summary>
		/// Takes the native handle once content has rendered and passes it to a helper that shows
		/// the window topmost. A failure is only logged.
		/// </summary>
		private void OnContentRendered(object sender, EventArgs e)
		{
			try
			{
				var handle = new WindowInteropHelper(this).Handle;
				WinApi32Window.ShowWindowTopMost(handle);
			}
			catch (Exception ex)
			{
				Log.Error(LogModule.Global, "Window activation failed: " + ex.Message);
			}
		}

		/// <summary>
		/// Reads a session's lock state with WTSQuerySessionInformation using the extended session
		/// info class.
		/// </summary>
		private static class SessionInfo
		{
			public enum LockState
			{
				Unknown = 0,
				Locked = 1,
				Unlocked = 2
			}

			/// <summary>
			/// Sequential layouts mirror the native session info structures so PtrToStructure can
			/// copy the returned buffer. Only the level 1 variant is declared.
			/// </summary>
			[StructLayout(LayoutKind.Sequential)]
			private struct WTSINFOEX
			{
				public uint Level;
				public uint Reserved;
				public WTSINFOEX_LEVEL Data;
			}

			[StructLayout(LayoutKind.Sequential)]
			private struct WTSINFOEX_LEVEL
			{
				public WTSINFOEX_LEVEL1 WTSInfoExLevel1;
			}

			[StructLayout(LayoutKind.Sequential)]
			private struct WTSINFOEX_LEVEL1
			{
				public uint SessionId;
				public WTS_CONNECTSTATE_CLASS SessionState;
				public int SessionFlags;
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
			};

			private enum WTS_TYPE_CLASS
			{
				WTSTypeProcessInfoLevel0,
				WTSTypeProcessInfoLevel1,
				WTSTypeSessionInfoLevel1
			}

			/// <summary>
			/// Member order gives each value its native number, with WTSSessionInfoEx at 25, so
			/// entries must not be reordered or removed.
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

			[DllImport("wtsapi32.dll")]
			private static extern int WTSQuerySessionInformation(
				IntPtr h_server,
				[MarshalAs(UnmanagedType.U4)] uint SessionId,
				[MarshalAs(UnmanagedType.U4)] WTS_INFO_CLASS WTSInfoClass,
				out IntPtr ppBuffer,
				[MarshalAs(UnmanagedType.U4)] out uint pBytesReturned);

			[DllImport("wtsapi32.dll")]
			private static extern void WTSFreeMemoryEx(
				WTS_TYPE_CLASS WTSTypeClass,
				IntPtr pMemory,
				uint NumberOfEntries);

			[DllImport("wtsapi32.dll")]
			private static extern void WTSFreeMemory(IntPtr pMemory);

			private static readonly IntPtr WTS_CURRENT_SERVER = IntPtr.Zero;
			private const int FALSE = 0;
			/// <summary>
			/// Flag values meaning locked and unlocked on systems other than Windows 7.
			/// </summary>
			private const int WTS_SESSIONSTATE_LOCK = 0x00000000;
			private const int WTS_SESSIONSTATE_UNLOCK = 0x00000001;

			private static bool _is_win7 = false;

			/// <summary>
			/// Windows 7 is NT version 6.1. GetSessionLockState reads its flags with the opposite
			/// meaning.
			/// </summary>
			static SessionInfo()
			{
				var os = Environment.OSVersion;
				_is_win7 = ((os.Platform == PlatformID.Win32NT)
					&& (os.Version.Major == 6)
					&& (os.Version.Minor == 1));
			}

			public static LockState GetSessionLockState(uint session_id)
			{
				IntPtr tInfo;
				uint szOut;
				var result = WTSQuerySessionInformation(WTS_CURRENT_SERVER, session_id,
					WTS_INFO_CLASS.WTSSessionInfoEx,
					out tInfo, out szOut);

				// A zero return means the query failed, and the state is reported as Unknown.
				if (result == FALSE)
				{
					return LockState.Unknown;
				}

				var tInfoEx = ((WTSINFOEX) Marshal.PtrToStructure(tInfo, typeof (WTSINFOEX)));
				// Only level 1 data is laid out here, so any other level gives Unknown.
				if (tInfoEx.Level != 1)
				{
					return LockState.Unknown;
				}

				var sessionFlags = tInfoEx.Data.WTSInfoExLevel1.SessionFlags;

				// The flags are copied out before the buffer is freed, so nothing reads native
				// memory afterwards.
				WTSFreeMemory(tInfo);

				// On Windows 7, flag 1 means locked and 0 unlocked; elsewhere, 0 means locked and
				// 1 unlocked. Any other value is Unknown.
				if (_is_win7)
				{
					switch (sessionFlags)
					{
						case WTS_SESSIONSTATE_UNLOCK:
							return LockState.Locked;
						case WTS_SESSIONSTATE_LOCK:
							return LockState.Unlocked;
						default:
							return LockState.Unknown;
					}
				}
				else
				{
					switch (sessionFlags)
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
	}
}
