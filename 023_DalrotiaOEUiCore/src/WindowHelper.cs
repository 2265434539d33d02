/*
 * Sizes and places WinForms windows inside a screen's working area, and can drop a window from
 * Alt+Tab by adding the tool-window extended style through user32. MoveToPosition picks the
 * strategy. It can clamp the size to the window's screen and then center the window or pin it near
 * the notification area. Or it can resize around the current center and push the result back on
 * screen. Centering and notification placement use the screen holding the taskbar, while sizing
 * uses the screen holding the window handle.
 */
using Dalrotia.OE.WinCore.Interface;
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Dalrotia.OE.UiCore
{
    public class WindowHelper:IWindowHelper
    {
        internal static class NativeMethods
        {
            public enum GetWindowLongFields
            {
                GWL_EXSTYLE = (-20)
            }

            [Flags]
            public enum ExtendedWindowStyles
            {
                WS_EX_TOOLWINDOW = 0x00000080,
            }

            [DllImport("user32.dll", EntryPoint = "GetWindowLong", CharSet = CharSet.Auto)]
            [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Portability", 
                                                             "CA1901:PInvokeDeclarationsShouldBePortable", 
                                                             Justification = "copied from http://referencesource.microsoft.com/#System.Windows.Forms/ndp/fx/src/winforms/Managed/System/WinForms/UnsafeNativeMethods.cs")]
            private static extern IntPtr GetWindowLong32(
                [In] HandleRef hWnd,
                int nIndex);    

            [DllImport("user32.dll", EntryPoint = "GetWindowLongPtr", CharSet = CharSet.Auto)]
            [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Interoperability",
                                                             "CA1400:PInvokeEntryPointsShouldExist",
                                                             Justification = "copied from http://referencesource.microsoft.com/#System.Windows.Forms/ndp/fx/src/winforms/Managed/System/WinForms/UnsafeNativeMethods.cs")]
            private static extern IntPtr GetWindowLongPtr64(
                [In] HandleRef hWnd,
                int nIndex);

            [DllImport("user32.dll", EntryPoint = "SetWindowLong", CharSet = CharSet.Auto)]
            [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Portability",
                                                             "CA1901:PInvokeDeclarationsShouldBePortable",
                                                             Justification = "copied from http://referencesource.microsoft.com/#System.Windows.Forms/ndp/fx/src/winforms/Managed/System/WinForms/UnsafeNativeMethods.cs")]
            private static extern IntPtr SetWindowLongPtr32(
                [In] HandleRef hWnd,
                int nIndex,
                [In] HandleRef dwNewLong);

            [DllImport("user32.dll", EntryPoint = "SetWindowLongPtr", CharSet = CharSet.Auto)]
            [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Interoperability", 
                                                             "CA1400:PInvokeEntryPointsShouldExist", 
                                                             Justification = "copied from http://referencesource.microsoft.com/#System.Windows.Forms/ndp/fx/src/winforms/Managed/System/WinForms/UnsafeNativeMethods.cs")]
            private static extern IntPtr SetWindowLongPtr64(
                [In] HandleRef hWnd,
                int nIndex,
                [In] HandleRef dwNewLong);


            /// <summary>
            /// IntPtr.Size is 4 in a 32-bit process, where user32 exports only GetWindowLong; a
            /// 64-bit process calls GetWindowLongPtr so the full pointer-sized value is read.
            /// </summary>
            public static IntPtr GetWindowLong(HandleRef hWnd, int nIndex)
            {
                if (IntPtr.Size == 4)
                {
                    return GetWindowLong32(hWnd, nIndex);
                }
                return GetWindowLongPtr64(hWnd, nIndex);
            }

            /// <summary>
            /// Uses the same bitness switch as GetWindowLong; the returned previous value is
            /// discarded by the callers here.
            /// </summary>
            public static IntPtr SetWindowLong(HandleRef hWnd, int nIndex, HandleRef dwNewLong)
            {
                if (IntPtr.Size == 4)
                {
                    return SetWindowLongPtr32(hWnd, nIndex, dwNewLong);
                }
                return SetWindowLongPtr64(hWnd, nIndex, dwNewLong);
            }
        }

        /// <summary>
        /// Read-modify-write of the extended style: OR-ing in WS_EX_TOOLWINDOW keeps every other
        /// bit, and tool windows are left out of the Alt+Tab list. Reading window.Handle creates
        /// the native window if it does not exist yet.
        /// </summary>
        public void HideFromAltTab(Form window)
        {
            int styleFlags = GetWindowsStyleFlags(window);
            styleFlags = AddWindowsStyle(styleFlags, NativeMethods.ExtendedWindowStyles.WS_EX_TOOLWINDOW);
            SetWindowsStyleFlags(window, styleFlags);
        }

        private static int GetWindowsStyleFlags(Form window)
        {
            // Get window's current styles
            return (int)NativeMethods.GetWindowLong(new HandleRef(window, window.Handle), (int)NativeMethods.GetWindowLongFields.GWL_EXSTYLE);
        }

        /// <summary>
        /// The flags are wrapped as a pointer-sized HandleRef only to fit the shared SetWindowLong
        /// signature.
        /// </summary>
        private static void SetWindowsStyleFlags(Form window, int styleFlags)
        {
            // Set window with new styles
            NativeMethods.SetWindowLong(new HandleRef(window, window.Handle), (int)NativeMethods.GetWindowLongFields.GWL_EXSTYLE, new HandleRef(styleFlags, new IntPtr(styleFlags)));
        }

        private static int AddWindowsStyle(int styleFlags, NativeMethods.ExtendedWindowStyles style)
        {
            styleFlags |= (int)style;
            return styleFlags;
        }

        /// <summary>
        /// Center and SystrayIconArea clamp the size on the window's own screen before placing it,
        /// while Current keeps the window roughly where it is. A value that no case matches changes
        /// nothing.
        /// </summary>
        public void MoveToPosition(Form window, int margin, WindowPosition pos, int width, int height)
        {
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
                case WindowPosition.Current:
                    ResizeWindow(window, width, height);
                    break;
            }
        }

        /// <summary>
        /// Caps the width at the working area: 1600 on a 1366-wide area gives 1366. Smaller values,
        /// including zero or negative ones, pass through unchanged.
        /// </summary>
        public int CalculateMaxWidth(Screen screen, int desiredWidth)
        {
            return desiredWidth > screen.WorkingArea.Width ? screen.WorkingArea.Width : desiredWidth;
        }

        public int CalculateMaxHeight(Screen screen, int desiredHeight)
        {
            return desiredHeight > screen.WorkingArea.Height ? screen.WorkingArea.Height : desiredHeight;
        }

        private void SetWindowSize(Form window, int width, int height)
        {
            var screen = Screen.FromHandle(window.Handle);

            int maxWidth = CalculateMaxWidth(screen, width);
            int maxHeight = CalculateMaxHeight(screen, height);

            window.Size = new Size(maxWidth, maxHeight);
        }

        /// <summary>
        /// Grows or shrinks the current bounds evenly around their center, then shifts them back
        /// inside the working area so the resized window stays on its screen.
        /// </summary>
        public void ResizeWindow(Form window, int width, int height)
        {
            // where would the window end if we only change size
            Rectangle newWindowRect = new Rectangle(new Point(window.Left, window.Top),
                                                    new Size(window.Width, window.Height));

            var screen = Screen.FromHandle(window.Handle);
            width = CalculateMaxWidth(screen, width);
            height = CalculateMaxHeight(screen, height);

            // Half of the size change goes to each side. Going from 400 to 600 wide gives 100, so
            // Inflate moves Left 100 to the left and makes the width 600. For 401 to 600, integer
            // division gives 99 and a 599-wide rectangle; the real size still comes from width, so
            // the spare pixel ends up on the right.
            int width_delta = (width - newWindowRect.Width)/2;
            int height_delta = (height - newWindowRect.Height)/2;

            // resize the rectangle
            newWindowRect.Inflate(width_delta, height_delta);
            // Clamping is done on the inflated rectangle, so the location set below already lies
            // within the working area.
            newWindowRect = MoveRectInto(newWindowRect, screen.WorkingArea);

            window.Size = new Size(width, height);
            window.Location = new Point(newWindowRect.Left, newWindowRect.Top);
        }

        /// <summary>
        /// Left and top overflow are measured first; a right or bottom overflow then replaces that
        /// delta, so the right or bottom edge wins if both sides spill over. For example, with a
        /// working area whose right edge is 1920 and a rect at left 1800 with width 300, shift_left
        /// is 180 and the new left is 1620. Rectangle is a struct, so Offset changes the local copy
        /// that is returned.
        /// </summary>
        private Rectangle MoveRectInto(Rectangle rect, Rectangle workingArea)
        {
            int deltaX = 0;
            int deltaY = 0;

            if (rect.Left < workingArea.Left)
                deltaX = workingArea.Left - rect.Left;

            if (rect.Top < workingArea.Top)
                deltaY = workingArea.Top - rect.Top;

            // if we are too far out to the right move us to the left as far as we can
            int shift_left = rect.Left + rect.Width - workingArea.Right;
            if (shift_left > 0)
                deltaX = -shift_left;

            // if we are too far down move us up as far as we can
            int shift_up = rect.Top + rect.Height - workingArea.Bottom;
            if (shift_up > 0)
                deltaY = -shift_up;

            rect.Offset(deltaX, deltaY);

            return rect;
        }

        public void MoveToNotificationArea(Form window, int margin)
        {
            window.Location = GetNotificationAreaPosition(window.Width, window.Height, margin);
        }

        /// <summary>
        /// Picks the corner of the working area at the taskbar's notification end, applying margin
        /// only on the axis that faces the taskbar. With a working area of 0,0,1920,1040, a bottom
        /// taskbar, width 300, height 200 and margin 10, the result is (1620, 830). An edge that no
        /// case matches leaves (0, 0).
        /// </summary>
        public Point GetNotificationAreaPosition(int width, int height, int margin)
        {
            Screen screen = Screen.FromPoint(UiNativeMethods.TaskBar.Object.GetTaskBarLocation());
            // The working area excludes the taskbar, so the computed positions sit beside the
            // taskbar rather than under it.
            Rectangle workingArea_r = screen.WorkingArea;
            UiNativeMethods.TaskBar.TaskBarEdge edge = UiNativeMethods.TaskBar.Object.GetTaskBarEdge();

            int x = 0;
            int y = 0;

            switch (edge)
            {
                case UiNativeMethods.TaskBar.TaskBarEdge.Bottom:
                    x = workingArea_r.Right - width;
                    y = workingArea_r.Bottom - height - margin;
                    break;

                case UiNativeMethods.TaskBar.TaskBarEdge.Top:
                    x = workingArea_r.Right - width;                 
                    y = workingArea_r.Top + margin;
                    break;

                case UiNativeMethods.TaskBar.TaskBarEdge.Left:                   
                    x = workingArea_r.Left + margin;
                    y = workingArea_r.Bottom - height;
                    break;

                case UiNativeMethods.TaskBar.TaskBarEdge.Right:
                    x = workingArea_r.Right - width - margin;
                    y = workingArea_r.Bottom - height;
                    break;
            }

            return new Point(x, y);
        }

        /// <summary>
        /// Centers on the taskbar's screen, which need not be the window's screen. Float halves
        /// keep half pixels until the final cast truncates them: a 301-wide window on a 1920-wide
        /// area at left 0 gets x 809.5, stored as 809. A window larger than the area gets a
        /// negative offset.
        /// </summary>
        public void MoveToCenter(Form window)
        {
            var screen = Screen.FromPoint(UiNativeMethods.TaskBar.Object.GetTaskBarLocation());
            Rectangle workingArea_r = screen.WorkingArea;
            Size windowSize = window.Size;

            float x = workingArea_r.Left + (workingArea_r.Width / 2f) - (windowSize.Width / 2f);
            float y = workingArea_r.Top + (workingArea_r.Height / 2f) - (windowSize.Height / 2f);

            window.Location = new Point((int) x, (int) y);
        }
    }
}
