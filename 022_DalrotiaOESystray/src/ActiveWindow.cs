/*
 * Reports whether the foreground window covers the full height of the monitor it is on.
 * IsFullScreen gets the foreground handle, skips the desktop and shell windows through the two
 * helpers, then compares the window rectangle from user32 with the bounds of the screen that holds
 * it.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Dalrotia.OE.Systray
{
    public static class ActiveWindow
    {
        public static bool IsFullScreen()
        {
            // Zero means no window has the focus, as can happen while activation changes hands;
            // the method then falls through to false.
            IntPtr windowHandle = NativeMethods.GetForegroundWindow();

            if (windowHandle != IntPtr.Zero && !IsShellWindow(windowHandle) && !IsDesktopWindow(windowHandle))
            {
                NativeMethods.Rect windowRect;
                NativeMethods.GetWindowRect(windowHandle, out windowRect);
                var screenBounds = Screen.FromHandle(windowHandle).Bounds;
                // Only height is compared. On a 1920x1080 screen, a window with Top 0 and Bottom
                // 1080 gives 1080 >= 1080, so true, whatever its width.
                if (windowRect.Bottom - windowRect.Top >= screenBounds.Height)
                {
                    return true;
                }
            }
            return false;
        }

        private static bool IsDesktopWindow(IntPtr windowHandle)
        {
            IntPtr desktopWindow = NativeMethods.GetDesktopWindow();
            return windowHandle.Equals(desktopWindow);
        }

        private static bool IsShellWindow(IntPtr windowHandle)
        {
            IntPtr shellWindow = NativeMethods.GetShellWindow();
            return windowHandle.Equals(shellWindow);
        }

        private static class NativeMethods
        {
            [DllImport("user32.dll")]
            public static extern IntPtr GetForegroundWindow();

            [DllImport("user32.dll", SetLastError = true)]
            public static extern int GetWindowRect(IntPtr hwnd, out Rect rc);

            [DllImport("user32.dll")]
            public static extern IntPtr GetDesktopWindow();

            [DllImport("user32.dll")]
            public static extern IntPtr GetShellWindow();

            /// <summary>
            /// The field order must match the native RECT layout (left, top, right, bottom),
            /// because GetWindowRect fills the struct by position.
            /// </summary>
            public struct Rect
            {
                public int Left;
                public int Top;
                public int Right;
                public int Bottom;
            }
        }
    }
}
