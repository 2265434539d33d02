/*
 * Asks native code to keep a NotifyIcon always visible in the notification area.
 * SetAlwaysVisibleInTaskbar reads the icon's private "window" field through DynamicFieldGet and
 * passes that window's handle to the native MakeTrayIconVisible. A null window and a false native
 * return map to their own result values.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Dalrotia.OE.WinCore.Extensions;

namespace Dalrotia.OE.Systray
{
    public static class NotifyIconExtensions
    {
        public enum SetVisibiltyResult
        {
            Success,
            NoMainWindow,
            NativeCallFailed
        }

        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands",
            Justification = "This call site is trusted.")]
        public static SetVisibiltyResult SetAlwaysVisibleInTaskbar(this NotifyIcon notifyIcon)
        {
            NativeWindow window = notifyIcon.DynamicFieldGet<NativeWindow>("window");
            if (window == null)
            {
                return SetVisibiltyResult.NoMainWindow;
            }

            if (!NativeMethods.MakeTrayIconVisible(window.Handle))
            {
                return SetVisibiltyResult.NativeCallFailed;
            }

            return SetVisibiltyResult.Success;
        }

        internal static class NativeMethods
        {
            /// <summary>
            /// SetLastError is set, so after a false return Marshal.GetLastWin32Error gives the
            /// error code the native call left.
            /// </summary>
            [DllImport("Dalrotia.OE.NativeCore.dll", CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
            public static extern bool MakeTrayIconVisible(IntPtr mainWindowHandle);
        }
    }
}
