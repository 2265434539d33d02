/*
 * Reports whether the foreground window is full-screen, using Win32 calls from user32.dll.
 * IsFullScreen takes the foreground handle, rejects the shell and desktop windows, then compares
 * the window's height with the bounds of the screen that holds it. The private helpers and the
 * nested NativeMethods class only serve this one check.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Dalrotia.OE.Systray {
    public static class ActiveWindow {
        public static bool IsFullScreen() {
            IntPtr windowHandle = NativeMethods.GetForegroundWindow();
            if (windowHandle != IntPtr.Zero) {
                // The desktop and shell windows span the whole screen, so without this exclusion
                // an empty desktop in the foreground would count as full-screen.
                if (IsShellWindow(windowHandle) || IsDesktopWindow(windowHandle)) {
                    return false;
                }
                NativeMethods.Rect windowPosition;
                NativeMethods.GetWindowRect(windowHandle, out windowPosition);
                Rectangle screenResolution = Screen.FromHandle(windowHandle).Bounds;
                // Only height is tested, and the test is at least, not equal: a 1080-pixel-tall
                // window on a 1080-pixel screen gives true, but a maximized window beside a bottom
                // taskbar is shorter and gives false.
                if ((windowPosition.Bottom - windowPosition.Top) >= screenResolution.Height ) {
                    return true;
                }
            }
            return false;
        }

        static bool IsDesktopWindow(IntPtr windowHandle) {
            IntPtr desktopWindowHandle = NativeMethods.GetDesktopWindow();
            return windowHandle.Equals(desktopWindowHandle);
        }

        static bool IsShellWindow(IntPtr windowHandle) {
            IntPtr shellWindowHandle = NativeMethods.GetShellWindow();
            return windowHandle.Equals(shellWindowHandle);
        }

        static class NativeMethods {
            [DllImport("user32.dll")]
            public static extern IntPtr GetForegroundWindow();

            [DllImport("user32.dll", SetLastError = true)]
            public static extern int GetWindowRect(IntPtr hwnd, out Rect rc);

            [DllImport("user32.dll")]
            public static extern IntPtr GetDesktopWindow();

            [DllImport("user32.dll")]
            public static extern IntPtr GetShellWindow();

            /// <summary>
            /// Field order Left, Top, Right, Bottom matches the layout GetWindowRect writes into.
            /// </summary>
            public struct Rect {
                public int Left;

                public int Top;

                public int Right;

                public int Bottom;
            }
        }
    }
}
