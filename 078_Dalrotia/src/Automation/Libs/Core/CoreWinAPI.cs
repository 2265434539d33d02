/*
 * Declares the user32 GetWindowRect import together with the sequential Rect it fills, whose four
 * ints must stay in Left, Top, Right, Bottom order to match the native layout.
 */
using System;
using System.Runtime.InteropServices;

namespace Automation.Libs.Core
{
    /// <summary>The user32 window-rectangle call the help overlay sizes itself by.</summary>
    public static class CoreWinAPI
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct Rect
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetWindowRect(IntPtr hWnd, ref Rect lpRect);
    }
}
