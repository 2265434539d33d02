using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using Dalrotia.OE.WinCore.GUIHelpers;
using Dalrotia.OE.WinCore.GUIHelpers.GUINativeMethods;

using Point = System.Windows.Point;
using Rectangle = System.Drawing.Rectangle;
using Screen = System.Windows.Forms.Screen;
using Window = System.Windows.Window;

namespace Dalrotia.OE.MiniGui
{
    /// <summary>
    /// Helper class for the manipulation of windows
    /// 
    /// implementation of the IWindowHelper interface
    /// </summary>
    public class WindowHelper : IWindowHelper
    {
        /// <summary>
        /// Win32 declarations used to change a window's extended style.
        /// </summary>
        internal static class NativeMethods
        {
            [Flags]
            public enum ExtendedWindowStyles
            {
                /// <summary>
                /// A tool window is left out of the Alt+Tab list and the taskbar.
                /// </summary>
                WS_EX_TOOLWINDOW = 0x00000080
            }

            public enum GetWindowLongFields
            {
                GWL_EXSTYLE =  -20
            }

            internal static IntPtr GetWindowLong(HandleRef hWnd, int nIndex)
            {
                // 32-bit user32 exports only GetWindowLong, not GetWindowLongPtr, so the entry
                // point is chosen by pointer size.
                if (IntPtr.Size == 4)
                    return GetWindowLong32(hWnd, nIndex);

                return GetWindowLongPtr64(hWnd, nIndex);
            }


            [DllImport("user32.dll", EntryPoint = "GetWindowLong", CharSet = CharSet.Auto)]
            [SuppressMessage("Microsoft.Portability", "CA1901:PInvokeDeclarationsShouldBePortable", Justification="copied from http://referencesource.microsoft.com/#System.Windows.Forms/ndp/fx/src/winforms/Managed/System/WinForms/UnsafeNativeMethods.cs")]
            private static extern IntPtr GetWindowLong32(HandleRef hWnd, int nIndex);

            [DllImport("user32.dll", EntryPoint = "GetWindowLongPtr", CharSet = CharSet.Auto)]
            [SuppressMessage("Microsoft.Interoperability", "CA1400:PInvokeEntryPointsShouldExist", Justification="copied from http://referencesource.microsoft.com/#System.Windows.Forms/ndp/fx/src/winforms/Managed/System/WinForms/UnsafeNativeMethods.cs")]
            private static extern IntPtr GetWindowLongPtr64(HandleRef hWnd, int nIndex);


            internal static IntPtr SetWindowLong(HandleRef hWnd, int nIndex, HandleRef dwNewLong)
            {
                // Same split as GetWindowLong: SetWindowLongPtr is only exported on 64-bit.
                if (IntPtr.Size == 4)
                    return SetWindowLongPtr32(hWnd, nIndex, dwNewLong);
                    
                return SetWindowLongPtr64(hWnd, nIndex, dwNewLong);
            }

            [DllImport("user32.dll", EntryPoint = "SetWindowLong", CharSet = CharSet.Auto)]
            [SuppressMessage("Microsoft.Portability", "CA1901:PInvokeDeclarationsShouldBePortable", Justification="copied from http://referencesource.microsoft.com/#System.Windows.Forms/ndp/fx/src/winforms/Managed/System/WinForms/UnsafeNativeMethods.cs")]
            private static extern IntPtr SetWindowLongPtr32(HandleRef hWnd, int nIndex, HandleRef dwNewLong);

            [DllImport("user32.dll", EntryPoint = "SetWindowLongPtr", CharSet = CharSet.Auto)]
            [SuppressMessage("Microsoft.Interoperability", "CA1400:PInvokeEntryPointsShouldExist", Justification="copied from http://referencesource.microsoft.com/#System.Windows.Forms/ndp/fx/src/winforms/Managed/System/WinForms/UnsafeNativeMethods.cs")]
            private static extern IntPtr SetWindowLongPtr64(HandleRef hWnd, int nIndex, HandleRef dwNewLong);

            [DllImport("user32.dll", SetLastError = true, EntryPoint = "SwitchToThisWindow")]
            [SuppressMessage("Microsoft.Portability", "CA1901:PInvokeDeclarationsShouldBePortable", Justification="copied from http://referencesource.microsoft.com/#System.Windows.Forms/ndp/fx/src/winforms/Managed/System/WinForms/UnsafeNativeMethods.cs")]
            public static extern void SwitchToThisWindow(IntPtr hWnd, bool fAltTab);
        }

        public enum WindowPosition
        {
            Current = 0,
            SystrayIconArea = 1,
            Center = 2,
        }

        public void HideFromAltTab(Window window)
        {
            // The Handle is zero until the window's source exists, so call this after the window
            // has been shown or its source initialized.
            var windowInteropHelper = new WindowInteropHelper(window);
            // Read-modify-write: existing extended styles are kept and only the tool-window bit is
            // added.
            var styleFlags = (int) GetWindowsStyleFlags(windowInteropHelper);
            styleFlags = AddWindowsStyle(styleFlags, NativeMethods.ExtendedWindowStyles.WS_EX_TOOLWINDOW);
            SetWindowsStyleFlags(windowInteropHelper, styleFlags);
        }

        static IntPtr GetWindowsStyleFlags(WindowInteropHelper windowInteropHelper)
        {
            return NativeMethods.GetWindowLong(new HandleRef(windowInteropHelper, windowInteropHelper.Handle), (int) NativeMethods.GetWindowLongFields.GWL_EXSTYLE);  
        }

        static void SetWindowsStyleFlags(WindowInteropHelper windowInteropHelper, int styleFlags)
        {
            NativeMethods.SetWindowLong(new HandleRef(windowInteropHelper, windowInteropHelper.Handle), (int) NativeMethods.GetWindowLongFields.GWL_EXSTYLE, new HandleRef(styleFlags, (IntPtr)styleFlags));
        }

        private static int AddWindowsStyle(int styleFlags, NativeMethods.ExtendedWindowStyles style)
        {
            styleFlags |= (int) style;
            return styleFlags;
        }

        /// <summary>
        /// Move a window to a specified position and sets the size to the specified size (if the specified size is bigger 
        /// than the screen size, the window size is decreased if minimal)
        /// </summary>
        /// <param name="pos">position where to place the window</param>
        /// <param name="window">Window instance to move</param>
        /// <param name="margin">margin to screen boarder</param>
        /// <param name="width">desired with</param>
        /// <param name="height">desired height</param>
        public void MoveToPosition(WindowPosition pos, Window window, double margin, double width, double height)
        {
            // Center and SystrayIconArea size the window first, because both compute the position
            // from the final Width and Height.
            switch (pos)
            {
                case WindowPosition.Center:
                    SetWindowSize(window, width, height);
                    MoveToCenter(window);
                    break;
                case WindowPosition.SystrayIconArea:
                    SetWindowSize(window, width, height);
                    MoveToNotificationArea(window, margin);
                    break;
                // Current keeps the window where it is and grows or shrinks it around its own
                // centre.
                case WindowPosition.Current:
                    ResizeWindow(window, width, height);
                    break;
            }
        }

        /// <summary>
        /// Calculates the maximum window width based on the screen size.
        /// 
        /// If the desired width fits the screen, the desired width will be returned. Otherwise it gets the width of current
        /// screen (if the screen resolution is less than 800x600)
        /// </summary>
        /// <param name="screen">the current screen</param>
        /// <param name="desiredWidth">desired width</param>
        /// <returns>the maximum fitting width</returns>
        public double CalculateMaxWidth(Screen screen, double desiredWidth)
        {
            // Only shrinks, never enlarges. With a 1024 px wide working area, 1200 returns 1024
            // and 800 returns 800.
            if (desiredWidth > screen.WorkingArea.Width)
            {
                return screen.WorkingArea.Width;
            }
            return desiredWidth;
        }


        /// <summary>
        /// Calculates the maximum window height based on the screen size.
        /// 
        /// If the desired height fits the screen, the desired height will be returned. Otherwise it gets the height 
        /// of the current screen (if the screen resolution is less than 800x600)
        /// </summary>
        /// <param name="screen">the current screen</param>
        /// <param name="desiredHeight">desired height</param>
        /// <returns>the maximum fitting height</returns>
        public double CalculateMaxHeight(Screen screen, double desiredHeight)
        {
            if (desiredHeight > screen.WorkingArea.Height)
            {
                return screen.WorkingArea.Height;
            }
            return desiredHeight;
        }

        /// <summary>
        /// Set the size of the window
        /// </summary>
        /// <param name="window">the window</param>
        /// <param name="width">desired width</param>
        /// <param name="height">desired height</param>
        private void SetWindowSize(Window window, double width, double height)
        {

            // Clamped against the screen the window is on now, which can differ from the taskbar's
            // screen used for positioning.
            var screen = Screen.FromHandle(new WindowInteropHelper(window).Handle);
            window.Width = CalculateMaxWidth(screen, width);
            window.Height = CalculateMaxHeight(screen, height);
        }


        /// <summary>
        /// Resize window. The window size is bounded to screen size.
        /// </summary>
        /// <param name="window">the window</param>
        /// <param name="width">desired width</param>
        /// <param name="height">desired height</param>
        public void ResizeWindow(Window window, double width, double height)
        {
            var rect = new Rect(new Point(window.Left, window.Top), new System.Windows.Size(window.Width, window.Height));
            var screen = Screen.FromHandle(new WindowInteropHelper(window).Handle);

            width = CalculateMaxWidth(screen, width);
            height = CalculateMaxHeight(screen, height);

            // Half the change goes to each side, so the centre stays fixed. Going from 400 to 600
            // wide gives dx = 100: Left 500 becomes 400 and Width becomes 600.
            var dx = (width - rect.Width) / 2;
            var dy = (height - rect.Height) / 2;

            rect.Inflate(dx, dy);
            // Inflating can push an edge off screen, so the rectangle is shifted back inside the
            // working area.
            rect = MoveRectInto(rect, screen.WorkingArea);

            window.Left = rect.Left;
            window.Top = rect.Top;
            window.Width = rect.Width;
            window.Height = rect.Height;
        }

        /// <summary>
        /// Move a rect into a rect (e.g. a window into the screen)
        /// </summary>
        /// <param name="rect">the rectangle to move</param>
        /// <param name="workingArea">the rect where the first rectangle should be moved into</param>
        /// <returns>the moved rectangle</returns>
        private Rect MoveRectInto(Rect rect, Rectangle workingArea)
        {
            double dx = 0;
            double dy = 0;

            if (rect.Left < workingArea.Left)
            {
                dx = workingArea.Left - rect.Left;
            }

            if (rect.Top < workingArea.Top)
            {
                dy = workingArea.Top - rect.Top;
            }

            // The right and bottom checks run last and replace any left or top shift. A rectangle
            // larger than the area ends up aligned to the right or bottom edge.
            double diff = rect.Left + rect.Width - workingArea.Right;
            if (diff > 0)
            {
                // The rectangle is shifted, not resized. Right 1100 against area Right 1024 gives
                // dx = -76.
                dx = -diff;
            }

            diff = rect.Top + rect.Height - workingArea.Bottom;
            if (diff > 0)
            {
                dy = -diff;
            }

            rect.Offset(dx, dy);

            return rect;
        }

        /// <summary>
        /// Move a window to the the notification area
        /// 
        /// the taskbar/systray can be on the following places: bottom(default), top, left and right
        /// this method moves the window relative to the taskbar position
        /// </summary>
        /// <param name="window">the window to move</param>
        /// <param name="margin">margin to the border of the screen</param>
        public void MoveToNotificationArea(Window window, double margin)
        {
            // Uses the screen holding the taskbar, not the window's own screen, and the working
            // area, which excludes the taskbar.
            var workingArea = Conversion.ToWpfRect(Screen.FromPoint(TaskBar.Object.GetTaskBarLocation()).WorkingArea);

            TaskBar.TaskBarEdge position = TaskBar.Object.GetTaskBarEdge();
            switch (position)
            {
                case TaskBar.TaskBarEdge.Bottom:
                    window.Left = (workingArea.Right - window.Width) - margin;
                    window.Top = (workingArea.Bottom - window.Height) - (margin);
                    break;
                case TaskBar.TaskBarEdge.Top:
                    window.Left = (workingArea.Right - window.Width) - margin;
                    window.Top = ((workingArea.Top) + margin);
                    break;
                case TaskBar.TaskBarEdge.Left:
                    window.Left = ((workingArea.Left) + margin);
                    window.Top = (workingArea.Bottom - window.Height) - (margin);
                    break;
                // The right-side taskbar uses the same bottom-right corner as Bottom; the working
                // area already ends at the taskbar.
                case TaskBar.TaskBarEdge.Right:
                    window.Left = (workingArea.Right - window.Width) - margin;
                    window.Top = (workingArea.Bottom - window.Height) - (margin);
                    break;
            }
        }

        /// <summary>
        /// Move the window to the center of the screen
        /// </summary>
        /// <param name="window">the instance of the Window to move</param>
        public void MoveToCenter(Window window)
        {
            var workingArea = Conversion.ToWpfRect(Screen.FromPoint(TaskBar.Object.GetTaskBarLocation()).WorkingArea);

            // Working area 0..1920 and window width 400 give Left = 960 - 200 = 760.
            window.Left = workingArea.Left + workingArea.Width / 2 - window.Width / 2;
            window.Top = workingArea.Top + workingArea.Height / 2 - window.Height / 2;
        }

        /// <summary>
        /// Switch to the window specified by the window handle. If the window is minimized it will be restored.
        /// 
        /// This is a hack since WPF has no functions the get a window handle form his window instances.
        /// </summary>
        /// <param name="hwnd">the window handle</param>
        /// <param name="method">the switching method (due backwards compatility with Windows XP)</param>
        public void SwitchToThisWindow(IntPtr hwnd, WindowSwitchingMethhod method)
        {
            // The bool tells Windows whether to switch as an Alt+Tab switch would.
            NativeMethods.SwitchToThisWindow(hwnd, method == WindowSwitchingMethhod.UseAltTabSequence);
        }
    }
}
