namespace Dalrotia.OE.MiniGui
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Windows;
    using Dalrotia.OE.WinCore.Utility;
    using Microsoft.Win32.SafeHandles;

    /// <summary>
    /// Defines an area where an arbitrary amount of <see cref="TrayIcon"/>s can be placed by processes,
    /// e.g. the windows notification area which is inside the winform of explorer.
    /// </summary>
    public class TrayIconArea : IDisposable
    {
        /// <summary>
        /// Handle to the process which is owning this icon area
        /// </summary>
        private SafeHandle processHandle;

        /// <summary>
        /// Initializes an instance of the TrayIconArea class.
        /// </summary>
        /// <param name="windowHandle">Handle to the window containing this area</param>
        private TrayIconArea(IntPtr windowHandle)
        {
            this.WindowHandle = windowHandle;
        }

        /// <summary>
        /// Gets the handle to the process which is owning the tray icon
        /// </summary>
        /// <remarks>
	    /// The handle which is used to manipulate the content of the area is an integral part
        /// of the returned object
        /// </remarks>
        public SafeHandle ProcessHandle
        {
           // Opened on first access and cached until Dispose. If OpenProcess fails, the resulting
           // handle is invalid, and GetTrayIcons checks for that.
           get { return this.processHandle ?? (this.processHandle = GetProcessHandleFromWindow(this.WindowHandle)); }
        }

        /// <summary>
        /// Gets the windows handle of the icon area
        /// </summary>
        public IntPtr WindowHandle { get; private set; }

        /// <summary>
        /// Gets the size of the icons in the area
        /// </summary>
        public Point SizeOfIcons
        {
            get
            {
                int sizeOfButtons = NativeMethods.SendMessage(
                    this.WindowHandle,
                    NativeMethods.WindowMessage.ToolbarButtonGetButtonSize,
                    IntPtr.Zero,
                    IntPtr.Zero).ToInt32();

                // The reply packs the width in the low word and the height in the high word. For
                // example, 0x00180020 gives width 32 and height 24.
                short height = (short)(sizeOfButtons >> 16);
                short width = (short)(sizeOfButtons & 0xFFFF);

                return new Point(width, height);
            }
        }

        /// <summary>
        /// Get all the notification area icon areas of the system
        /// </summary>
        /// <returns>A list that contains the corresponding notification area icon areas</returns>
        public static ListOfDisposables<TrayIconArea> GetTrayIconAreas()
        {
            var iconAreas = new ListOfDisposables<TrayIconArea>();
            // The search path is Shell_TrayWnd, then TrayNotifyWnd, then ToolbarWindow32 windows.
            // If a level is missing, the result is an empty list.
            var shellWindow = NativeMethods.FindWindow("Shell_TrayWnd", string.Empty);
            if (shellWindow == IntPtr.Zero)
            {
                return iconAreas;
            }

            IntPtr statusAreaWindow = NativeMethods.FindWindowEx(
                shellWindow,
                IntPtr.Zero,
                "TrayNotifyWnd",
                string.Empty);
            if (statusAreaWindow == IntPtr.Zero)
            {
                return iconAreas;
            }

            // EnumChildWindows visits all descendants, not only direct children. Returning true
            // keeps the enumeration going.
            NativeMethods.EnumChildWindows(
                statusAreaWindow,
                (iconAreaHandle, parameter) =>
                {
                    var buffer = new StringBuilder(128);
                    NativeMethods.GetClassName(iconAreaHandle, buffer, buffer.Capacity);
                    if (buffer.ToString() == "ToolbarWindow32")
                    {
                        iconAreas.Add(new TrayIconArea(iconAreaHandle));
                    }

                    return true;
                },
                IntPtr.Zero);

            return iconAreas;
        }

        private static SafeHandle GetProcessHandleFromWindow(IntPtr windowHandle)
        {
            uint processId;
            NativeMethods.GetWindowThreadProcessId(windowHandle, out processId);
            // ownsHandle is true, so disposing this handle closes the process handle.
            return new SafeWaitHandle(
                NativeMethods.OpenProcess(NativeMethods.ProcessAccessRights.All, false, processId),
                true);
        }

        private int GetNumberOfTrayIcons()
        {
            return NativeMethods.SendMessage(
                this.WindowHandle,
                NativeMethods.WindowMessage.ToolbarButtonCount,
                IntPtr.Zero,
                IntPtr.Zero).ToInt32();
        }

        /// <summary>
        /// Get all the icons contained in the icon area
        /// </summary>
        /// <returns>A list that contains the corresponding icons</returns>
        [SuppressMessage(
           "Microsoft.Security",
           "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands",
           Justification = "This call site is trusted.")]
        public List<TrayIcon> GetTrayIcons()
        {
            var icons = new List<TrayIcon>();
            // If the owning process cannot be opened, the result is an empty list.
            if (this.ProcessHandle == null || this.ProcessHandle.IsInvalid)
            {
                return icons;
            }

            // The count is queried again on every pass. Icon ids are the button indexes 0 to
            // count-1 at the time of each query.
            for (int i = 0; i < this.GetNumberOfTrayIcons(); i++)
            {
                var icon = this.CreateTrayIcon(i);
                if (icon != null)
                {
                    icons.Add(icon);
                }
            }

            return icons;
        }

        private TrayIcon CreateTrayIcon(int iconId)
        {
            return new TrayIcon(iconId, this);
        }

        /// <summary>
        /// Dispose the object
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        [SuppressMessage(
           "Microsoft.Security",
           "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands",
           Justification = "This call site is trusted.")]
        protected virtual void Dispose(bool disposing)
        {
            // The TrayIcons created from this area share this handle. They must not read further
            // after Dispose.
            if (this.processHandle != null)
            {
                this.processHandle.Dispose();
            }
        }
    }
}
