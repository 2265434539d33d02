/*
 * Turns Windows session notifications for the current session into SessionChanged events. The
 * constructor registers the given window with wtsapi32 and installs the object as an application
 * message filter. PreFilterMessage catches the WM_WTSSESSION_CHANGE messages that Windows then
 * posts, and forwards them through OnSessionChanged. Both the registration and the filter are
 * removed only when the application exits.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows.Forms;

namespace Dalrotia.OE.Systray
{
    /// <summary>
    /// Callers linking to this class must hold unmanaged-code permission, since it calls native
    /// functions.
    /// </summary>
    [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
    // using directly the native wtsapi32.dll functions
    public class WindowsSessionMonitor : ISessionMonitor, IMessageFilter
    {
        private readonly IntPtr windowHandle;

        public WindowsSessionMonitor(IntPtr windowHandle)
        {
            // The filter only sees messages pumped by Application's message loop, so
            // SessionChanged is raised on that thread.
            Application.AddMessageFilter(this);
            Application.ApplicationExit += Application_ApplicationExit;

            this.windowHandle = windowHandle;

            // NOTIFY_FOR_THIS_SESSION limits notifications to the session this process runs in.
            if (!NativeMethods.WTSRegisterSessionNotification(windowHandle, NativeMethods.NOTIFY_FOR_THIS_SESSION))
            {
                int error = Marshal.GetLastWin32Error();
                // An exception is thrown only when a nonzero error code was recorded.
                if (error != NativeMethods.ERROR_SUCCESS)
                {
                    throw new Win32Exception(error);
                }
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2123:OverrideLinkDemandsShouldBeIdenticalToBase", Justification = "Can't modify base class")]
        public event SessionChangedEventHandler SessionChanged;

        private void Application_ApplicationExit(object sender, EventArgs e)
        {
            Application.RemoveMessageFilter(this);
            // The unregister result is ignored; this runs once, at application exit.
            NativeMethods.WTSUnRegisterSessionNotification(windowHandle);
        }

        private void OnSessionChanged(WTSMessage wtsMessage)
        {
            if (SessionChanged != null)
            {
                SessionChanged(this, new Dalrotia.OE.WinCore.Interface.EventArgs<WTSMessage>(wtsMessage));
            }
        }

        #region IMessageFilter Members

        public bool PreFilterMessage(ref Message m)
        {
            if (m.Msg == NativeMethods.WM_WTSSESSION_CHANGE)
            {
                // wParam holds the change code, e.g. 7 becomes WTS_SESSION_LOCK; returning true
                // stops the message from being dispatched further, even when no handler is
                // attached.
                OnSessionChanged((WTSMessage)(int)m.WParam);
                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion

        #region Native methods

        protected class NativeMethods
        {
            internal const int NOTIFY_FOR_THIS_SESSION = 0;
            internal const int NOTIFY_FOR_ALL_SESSIONS = 1;

            internal const int WM_WTSSESSION_CHANGE = 0x02B1;
            internal const int WM_DESTROY = 2;

            internal const int ERROR_SUCCESS = 0;

            /// <summary>
            /// SetLastError lets the constructor read the failure code through
            /// Marshal.GetLastWin32Error.
            /// </summary>
            [DllImport("WtsApi32.dll", SetLastError = true)]
            internal static extern bool WTSRegisterSessionNotification(
                IntPtr hWnd,
                [MarshalAs(UnmanagedType.U4)] int dwFlags);

            [DllImport("WtsApi32.dll")]
            internal static extern bool WTSUnRegisterSessionNotification(IntPtr hWnd);
        }

        #endregion
    }
}
