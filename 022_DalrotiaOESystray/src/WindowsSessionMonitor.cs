namespace Dalrotia.OE.Systray
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;
    using System.Security.Permissions;
    using System.Threading;
    using System.Windows.Forms;

    using Dalrotia.OE.WinCore.Interface;

    /// <summary>
    /// Implements the windows message loop for session monitoring.
    /// </summary>
    [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
    public class WindowsSessionMonitor : ISessionMonitor, IMessageFilter
    {
        private readonly IntPtr windowHandle;

        private SessionChangedEventHandler sessionChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="WindowsSessionMonitor"/> class.
        /// </summary>
        /// <param name="windowHandle">The handle of the window that receives the session notifications.</param>
        public WindowsSessionMonitor(IntPtr windowHandle)
        {
            // The filter is added before registration; if registration throws, the filter and the
            // exit handler stay attached.
            Application.AddMessageFilter(this);
            Application.ApplicationExit += this.Application_ApplicationExit;
            this.windowHandle = windowHandle;

            // Notifications go to this window only for the current session; failure surfaces as a
            // Win32Exception carrying the last error.
            if (!NativeMethods.WTSRegisterSessionNotification(windowHandle, NativeMethods.NOTIFY_FOR_THIS_SESSION))
            {
                throw new Win32Exception();
            }
        }

        /// <summary>
        /// Received if a windows message is received.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2123:OverrideLinkDemandsShouldBeIdenticalToBase", Justification = "Can't modify base class")]
        public event SessionChangedEventHandler SessionChanged
        {
            // A compare-and-swap loop: the combined delegate is published only if no other thread
            // changed the field in the meantime, and otherwise the step is retried.
            add
            {
                SessionChangedEventHandler oldHandler;
                SessionChangedEventHandler handler = this.sessionChanged;
                do
                {
                    oldHandler = handler;
                    var newHandler = (SessionChangedEventHandler)Delegate.Combine(oldHandler, value);
                    handler = Interlocked.CompareExchange(ref this.sessionChanged, newHandler, oldHandler);
                }
                while (!ReferenceEquals(handler, oldHandler));
            }

            remove
            {
                SessionChangedEventHandler oldHandler;
                SessionChangedEventHandler handler = this.sessionChanged;
                do
                {
                    oldHandler = handler;
                    var newHandler = (SessionChangedEventHandler)Delegate.Remove(oldHandler, value);
                    handler = Interlocked.CompareExchange(ref this.sessionChanged, newHandler, oldHandler);
                }
                while (!ReferenceEquals(handler, oldHandler));
            }
        }

        /// <summary>
        /// Registration is undone on application exit only, so this instance must live for the
        /// whole run of the application.
        /// </summary>
        private void Application_ApplicationExit(object sender, EventArgs e)
        {
            Application.RemoveMessageFilter(this);
            NativeMethods.WTSUnRegisterSessionNotification(this.windowHandle);
        }

        private void OnSessionChanged(WTSMessage wtsMessage)
        {
            // Handlers run on the UI thread that pumps the message; a handler added concurrently
            // may miss the current message.
            if (this.sessionChanged != null)
            {
                this.sessionChanged(this, new EventArgs<WTSMessage>(wtsMessage));
            }
        }

        /// <summary>
        /// Filters the messages.
        /// </summary>
        /// <param name="m">The m.</param>
        /// <returns>True if the messages was handled, otherwise false.</returns>
        public bool PreFilterMessage(ref System.Windows.Forms.Message m)
        {
            if (m.Msg == NativeMethods.WM_WTSSESSION_CHANGE)
            {
                // The wParam carries the session change code, mapped directly onto WTSMessage
                // values 1 to 9.
                this.OnSessionChanged((WTSMessage)(int)m.WParam);
                // Returning true consumes the message, so the target window's own procedure never
                // sees it.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Contains the native methods.
        /// </summary>
        protected class NativeMethods
        {
            internal const int NOTIFY_FOR_THIS_SESSION = 0;
            internal const int NOTIFY_FOR_ALL_SESSIONS = 1;

            internal const int WM_WTSSESSION_CHANGE = 0x2b1;
            internal const int WM_DESTROY = 0x0002;

            /// <summary>
            /// Registers the window to receive WM_WTSSESSION_CHANGE notifications.
            /// </summary>
            /// <param name="hWnd">Handle to the window to be registered.</param>
            /// <param name="dwFlags">NOTIFY_FOR_THIS_SESSION or NOTIFY_FOR_ALL_SESSIONS.</param>
            /// <returns>True if register successfully, otherwise false.</returns>
            [DllImport("WtsApi32.dll", SetLastError = true)]
            internal static extern bool WTSRegisterSessionNotification(IntPtr hWnd, [MarshalAs(UnmanagedType.U4)] int dwFlags);

            /// <summary>
            /// Removes the WM_WTSSESSION_CHANGE notifications for the window.
            /// </summary>
            /// <param name="hWnd">Handle to the window to be unregistered.</param>
            /// <returns>True if unregister successfully, otherwise false.</returns>
            [DllImport("WtsApi32.dll")]
            internal static extern bool WTSUnRegisterSessionNotification(IntPtr hWnd);
        }
    }
}
