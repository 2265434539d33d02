/*
 * Decides whether the foreground window fills the full height of the monitor it is on. It uses
 * user32 calls to get the window handle and its rectangle, and WinForms Screen to get that
 * monitor's bounds. The desktop window and the shell window are ruled out, so an empty desktop
 * never counts as full screen.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Dalrotia.OE.MiniGui
{
    public static class ActiveWindow
    {
        public static bool IsFullScreen()
        {
            var foregroundWindow = NativeMethods.GetForegroundWindow();
            // A zero handle means there is no foreground window. In that case, or when the handle
            // is the shell or desktop window, control falls through to return false.
            if (foregroundWindow != IntPtr.Zero && !IsShellWindow(foregroundWindow) && !IsDesktopWindow(foregroundWindow))
            {
                NativeMethods.Rect rect;
                NativeMethods.GetWindowRect(foregroundWindow, out rect);
                var currentScreen = Screen.FromHandle(foregroundWindow);
                Rectangle screenRectangle = currentScreen.Bounds;

                // Only height is compared, so width does not matter. For example, a window 800
                // wide and 1080 high on a 1920x1080 monitor returns true.
                var windowHeight = rect.Bottom - rect.Top;
                if (windowHeight >= screenRectangle.Height)
                {
                    return true;
                }
            }

            return false;
        }

        private static bool IsDesktopWindow(IntPtr windowHandle)
        {
            var desktopWindowHandle = NativeMethods.GetDesktopWindow();
            return windowHandle.Equals(desktopWindowHandle);
        }


        private static bool IsShellWindow(IntPtr windowHandle)
        {
            var shellWindowHandle = NativeMethods.GetShellWindow();
            return windowHandle.Equals(shellWindowHandle);
        }

        static class NativeMethods
        {
            [DllImport("user32.dll", SetLastError = false)]
            public static extern IntPtr GetForegroundWindow();

            [DllImport("user32.dll", SetLastError = true)]
            public static extern int GetWindowRect(IntPtr hwnd, out Rect rc);

            [DllImport("user32.dll", SetLastError = false)]
            public static extern IntPtr GetDesktopWindow();

            [DllImport("user32.dll", SetLastError = false)]
            public static extern IntPtr GetShellWindow();

            /// <summary>
            /// The field order Left, Top, Right, Bottom matches the Win32 RECT layout that
            /// GetWindowRect writes into.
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
