using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using Dalrotia.OE.WinCore.Extensions;

namespace Dalrotia.OE.Systray
{
    public static class NotifyIconExtensions
    {
        /// <summary>
        /// Sets the visiblty of a NotifyIcon in Windows 7 to from now one always be displayed in the primary notification area.
        /// </summary>
        /// <remarks>Call only if NotifyIcon.Visible == true</remarks>
        /// <param name="notifyIcon">The NotifyIcon.</param>
        /// <returns>whether the call was successful</returns>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
        public static SetVisibiltyResult SetAlwaysVisibleInNotificationArea(this NotifyIcon notifyIcon)
        {
            // Reads the NotifyIcon's non-public field named "window", since the native handle is
            // needed but not exposed publicly.
            NativeWindow window = notifyIcon.DynamicFieldGet<NativeWindow>("window");

            // Without a native window there is no handle to pass on, so the native call is
            // skipped.
            if (window == null)
            {
                return SetVisibiltyResult.NoMainWindow;
            }

            // The handle of the icon's window is handed to the native library, which reports
            // success as a bool.
            if (NativeMethods.MakeTrayIconVisible(window.Handle) == false)
            {
                return SetVisibiltyResult.NativeCallFailed;
            }

            return SetVisibiltyResult.Success;
        }

        internal static class NativeMethods
        {
            [DllImport("Dalrotia.OE.NativeCore.dll", SetLastError = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
            public static extern bool MakeTrayIconVisible(IntPtr mainWindowHandle);
        }

        // Return type for the SetAlwaysVisibleInNotificationArea method
        public enum SetVisibiltyResult
        {
            /// <summary>
            /// Callers can tell a missing window apart from a failed native call by this result.
            /// </summary>
            Success,
            NoMainWindow,
            NativeCallFailed,
            // The member SystrayIcon checks for that the enum lacked: no failure.
            None = Success
        }
    }
}
