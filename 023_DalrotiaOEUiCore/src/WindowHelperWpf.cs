/*
 * Changes WPF windows through Win32 calls and screen geometry, without keeping any state between
 * calls. HideFromAltTab reads a window's extended style, ORs in the tool-window bit and writes the
 * result back, so the window drops out of the Alt+Tab list. NativeMethods chooses the 32-bit or
 * 64-bit user32 entry point by the process pointer size. MoveToNotificationArea asks
 * UiNativeMethods where the taskbar is and which edge it sits on. It converts that monitor's
 * working area to WPF units with Conversion, then sets the window's Left and Top to a corner
 * chosen by that edge.
 */
using System;
using System.Windows;
using System.Windows.Interop;

namespace Dalrotia.OE.UiCore
{
    public class WindowHelperWpf : IWindowHelperWpf
	{
        #region public methods

	    /// <summary>
	    /// WindowInteropHelper.Handle is zero until the window's native window exists, so call this
	    /// once the window has been shown or its source initialized.
	    /// </summary>
	    public void HideFromAltTab(Window window)
	    {
            var interopHelper = new WindowInteropHelper(window);
            // Read, modify, then write, so the window's other extended style bits are kept;
            // writing the tool-window bit alone would clear them.
            var styleFlags = GetWindowsStyleFlags(interopHelper);
            styleFlags = AddWindowsStyle(styleFlags, NativeMethods.ExtendedWindowStyles.WS_EX_TOOLWINDOW);
            SetWindowsStyleFlags(interopHelper, styleFlags);
	    }

	    /// <summary>
	    /// The margin is in WPF device independent units and is kept from both working-area edges
	    /// the window touches. Width and Height must hold real numbers, because an Auto size (NaN)
	    /// would make Left and Top NaN.
	    /// </summary>
	    public void MoveToNotificationArea(Window window, double margin)
	    {
	        // get the desktop rect in wpf device independent units
	        var workingArea = System.Windows.Forms.Screen.FromPoint(UiNativeMethods.TaskBar.Object.GetTaskBarLocation()).WorkingArea;
	        var screenArea = Conversion.ToWpfRect(workingArea);

            var taskBarEdge = UiNativeMethods.TaskBar.Object.GetTaskBarEdge();
            // Example with a bottom taskbar, a working area of 1920×1040, a 300×200 window and a
            // margin of 10: Left = 1920−300−10 = 1610 and Top = 1040−200−10 = 830.
            switch (taskBarEdge)
            {
                case UiNativeMethods.TaskBar.TaskBarEdge.Bottom:
                    window.Left = screenArea.Right - window.Width - margin;
                    window.Top = screenArea.Bottom - window.Height - margin;
                    break;
                // A top taskbar puts the window in the top-right corner, just under the taskbar.
                case UiNativeMethods.TaskBar.TaskBarEdge.Top:
                    window.Left = screenArea.Right - window.Width - margin;
                    window.Top = screenArea.Top + margin;
                    break;
                // A left taskbar puts the window in the bottom-left corner, beside the taskbar.
                case UiNativeMethods.TaskBar.TaskBarEdge.Left:
                    window.Left = screenArea.Left + margin;
                    window.Top = screenArea.Bottom - window.Height - margin;
                    break;
                case UiNativeMethods.TaskBar.TaskBarEdge.Right:
                    window.Left = screenArea.Right - window.Width - margin;
                    window.Top = screenArea.Bottom - window.Height - margin;
                    break;
                // For any other edge value, Left and Top are left unchanged.
                default:
                    break;
            }
	    }

        #endregion

        #region private methods

        /// <summary>
        /// OR only sets bits and never clears them, so calling this twice has the same effect as
        /// once. Example: 0x100 | 0x80 = 0x180.
        /// </summary>
        private static int AddWindowsStyle(int styleFlags, NativeMethods.ExtendedWindowStyles style)
        {
            styleFlags = styleFlags | (int)style;
            return styleFlags;
        }

        private static int GetWindowsStyleFlags(WindowInteropHelper windowInteropHelper)
        {
            // GWL_EXSTYLE (−20) selects the extended window style rather than the basic style.
            return (int)NativeMethods.GetWindowLong(new System.Runtime.InteropServices.HandleRef(windowInteropHelper, windowInteropHelper.Handle), (int)NativeMethods.GetWindowLongFields.GWL_EXSTYLE);
        }

        private static void SetWindowsStyleFlags(WindowInteropHelper windowInteropHelper, int styleFlags)
        {
            // The new flags are wrapped as a pointer-sized value, matching the dwNewLong parameter
            // that both the 32-bit and 64-bit entry points take.
            NativeMethods.SetWindowLong(new System.Runtime.InteropServices.HandleRef(windowInteropHelper, windowInteropHelper.Handle), (int)NativeMethods.GetWindowLongFields.GWL_EXSTYLE, new System.Runtime.InteropServices.HandleRef(styleFlags, new System.IntPtr(styleFlags)));
        }

        internal static class NativeMethods
        {
            public enum GetWindowLongFields : int
            {
                GWL_EXSTYLE = -20,
            }

            #region 32Bit

            /// <summary>
            /// Copied from http://referencesource.microsoft.com/#System.Windows.Forms/ndp/fx/src/winforms/Managed/System/WinForms/UnsafeNativeMethods.cs
            /// </summary>
            [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Portability", "CA1901:PInvokeDeclarationsShouldBePortable", Justification = "copied from http://referencesource.microsoft.com/#System.Windows.Forms/ndp/fx/src/winforms/Managed/System/WinForms/UnsafeNativeMethods.cs")]
            [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, EntryPoint = "GetWindowLong")]
            private static extern IntPtr GetWindowLong32(System.Runtime.InteropServices.HandleRef hWnd, int nIndex);

            /// <summary>
            /// Copied from http://referencesource.microsoft.com/#System.Windows.Forms/ndp/fx/src/winforms/Managed/System/WinForms/UnsafeNativeMethods.cs
            /// </summary>
            [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, EntryPoint = "GetWindowLongPtr")]
            [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Interoperability", "CA1400:PInvokeEntryPointsShouldExist", Justification = "copied from http://referencesource.microsoft.com/#System.Windows.Forms/ndp/fx/src/winforms/Managed/System/WinForms/UnsafeNativeMethods.cs")]
            private static extern IntPtr GetWindowLongPtr64(System.Runtime.InteropServices.HandleRef hWnd, int nIndex);

            /// <summary>
            /// Copied from http://referencesource.microsoft.com/#System.Windows.Forms/ndp/fx/src/winforms/Managed/System/WinForms/UnsafeNativeMethods.cs
            /// </summary>
            [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, EntryPoint = "SetWindowLong")]
            [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Portability", "CA1901:PInvokeDeclarationsShouldBePortable", Justification = "copied from http://referencesource.microsoft.com/#System.Windows.Forms/ndp/fx/src/winforms/Managed/System/WinForms/UnsafeNativeMethods.cs")]
            private static extern IntPtr SetWindowLongPtr32(System.Runtime.InteropServices.HandleRef hWnd, int nIndex, System.Runtime.InteropServices.HandleRef dwNewLong);

            /// <summary>
            /// Copied from http://referencesource.microsoft.com/#System.Windows.Forms/ndp/fx/src/winforms/Managed/System/WinForms/UnsafeNativeMethods.cs
            /// </summary>
            [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Interoperability", "CA1400:PInvokeEntryPointsShouldExist", Justification = "copied from http://referencesource.microsoft.com/#System.Windows.Forms/ndp/fx/src/winforms/Managed/System/WinForms/UnsafeNativeMethods.cs")]
            [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, EntryPoint = "SetWindowLongPtr")]
            private static extern IntPtr SetWindowLongPtr64(System.Runtime.InteropServices.HandleRef hWnd, int nIndex, System.Runtime.InteropServices.HandleRef dwNewLong);
            #endregion


            /// <summary>
            /// Copied from http://referencesource.microsoft.com/#System.Windows.Forms/ndp/fx/src/winforms/Managed/System/WinForms/UnsafeNativeMethods.cs
            /// </summary>
            public static IntPtr GetWindowLong(System.Runtime.InteropServices.HandleRef hWnd, int nIndex)
            {
                // IntPtr.Size is 4 only in a 32-bit process. There user32 is called through
                // GetWindowLong; the pointer-sized entry point is used otherwise.
                if (IntPtr.Size == 4)
                {
                    return GetWindowLong32(hWnd, nIndex);

                }
                return GetWindowLongPtr64(hWnd, nIndex);
            }

            public static IntPtr SetWindowLong(System.Runtime.InteropServices.HandleRef hWnd, int nIndex, System.Runtime.InteropServices.HandleRef dwNewLong)
            {
                // Uses the same pointer-size test as GetWindowLong, so reading and writing always
                // go through matching entry points.
                if (IntPtr.Size == 4)
                {
                    return SetWindowLongPtr32(hWnd, nIndex, dwNewLong);
                }
                return SetWindowLongPtr64(hWnd, nIndex, dwNewLong);
            }

            /// <summary>
            /// Marked as flags so that values can be combined with OR, as AddWindowsStyle does.
            /// </summary>
            [System.Flags]
            public enum ExtendedWindowStyles
            {
                WS_EX_TOOLWINDOW = 0x00000080,
            }
        }
        #endregion
    }

    public interface IWindowHelperWpf
    {
        /// <summary>
        /// Needs the window's native handle to exist, as in the implementation.
        /// </summary>
        void HideFromAltTab(Window window);
        void MoveToNotificationArea(Window window, double margin);
    }
}
