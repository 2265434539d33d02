/*
 * Finds icons in the taskbar notification area and reports, for each one, the owning process name,
 * whether it is hidden and where it sits on screen. The toolbar holding the icons lives in another
 * process, so each query allocates a scratch buffer inside that process, sends a toolbar message
 * that makes the toolbar write into the buffer, and copies the result back with ReadProcessMemory.
 * A TrayIcon reads all three values once, in its constructor. GetPosition walks every area and
 * icon that TrayIconArea supplies and returns the position of the first visible icon whose process
 * name matches.
 */
namespace Dalrotia.OE.MiniGui
{
    using System;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;
    using System.Windows;
    using Dalrotia.OE.WinCore;
    
    public class TrayIcon
    {
        /// <summary>
        /// Supplies the toolbar window handle, the handle of the toolbar's owning process and the
        /// shared icon size that every query below uses.
        /// </summary>
        private readonly TrayIconArea parentTrayIconArea;
        /// <summary>
        /// Zero-based button index within the toolbar, passed as wParam to each toolbar message.
        /// </summary>
        private readonly int iconId;

        public TrayIcon(int iconId, TrayIconArea parentTrayIconArea)
        {
            // Both fields must be set before the lookups below, because every lookup reads them.
            this.iconId = iconId;
            this.parentTrayIconArea = parentTrayIconArea;

            // Picks the button structure layout by the bitness the operating system reports:
            // ToolbarButton64 for a 64-bit system, ToolbarButton otherwise.
            if (!WindowsInfo.Is64BitOperatingSystem())
            {
                // Application handled as 32bit
                this.ProcessName = this.GetProcessNameOfIcon32();
                this.IsHidden = this.GetHiddenStateOfIcon32();
            }
            else
            {
                // Application handled as 64bit
                this.ProcessName = this.GetProcessNameOfIcon64();
                this.IsHidden = this.GetHiddenStateOfIcon64();
            }

            // Position is read after the other two values and is null when any step of its lookup
            // fails.
            this.Position = this.GetPositionOfIcon();
        }

        /// <summary>
        /// Gets executable name belonging to the icon
        /// Maybe a bit confusing thing of the name. This is the name of the .exe of the winform which is registered in the
        /// notification area
        /// </summary>
        public string ProcessName { get; private set; }

        /// <summary>
        /// True when state bit 0x08 of the button was set. It is also false when the button could
        /// not be read.
        /// </summary>
        public bool IsHidden { get; private set; }

        /// <summary>
        /// Screen point at the icon's centre, or null when it could not be determined.
        /// </summary>
        public Point? Position { get; private set; }

        [SuppressMessage(
           "Microsoft.Security",
           "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands",
           Justification = "This call site is trusted.")]
        internal static string GetProcessNameFromWindowHandle(IntPtr windowHandle)
        {
            uint processId;

            // Resolves the window to its process id, then to a Process. GetProcessById throws
            // ArgumentException when no process with that id is running.
            NativeMethods.GetWindowThreadProcessId(windowHandle, out processId);

            var process = Process.GetProcessById((int)processId);

            // Process.ProcessName has no file extension, so a caller of GetPosition must pass a
            // name such as "notepad" rather than "notepad.exe".
            return process.ProcessName;
        }

        [SuppressMessage(
            "Microsoft.Security",
            "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands",
            Justification = "This call site is trusted.")]
        private string GetProcessNameOfIcon32()
        {
            // The buffer must be in the toolbar's process because the toolbar writes the button
            // data into its own address space. The using frees the buffer with VirtualFreeEx on
            // every return path.
            using (var virtualBufferHandle = SafeVirtualAllocHandle<NativeMethods.ToolbarButton>.Create(this.parentTrayIconArea.ProcessHandle))
            {
                // Asks the toolbar to copy button number iconId into the remote buffer.
                NativeMethods.SendMessage(
                        this.parentTrayIconArea.WindowHandle,
                        NativeMethods.WindowMessage.ToolbarGetButton,
                        new IntPtr(this.iconId),
                        virtualBufferHandle.BufferPointer);

                NativeMethods.ToolbarButton button;
                // A failed or short read gives an empty name, so the icon can match only an empty
                // search name.
                if (!virtualBufferHandle.ReadMemory(out button))
                {
                    // No process name could be retrieved
                    return string.Empty;
                }

                int numberOfReadBytes;
                IntPtr processWindowHandle;
                // The button's application-defined value is itself an address in the toolbar's
                // process. The first pointer-sized value stored there is taken as the window
                // handle of the icon's owner, which needs this second remote read.
                var success = NativeMethods.ReadProcessMemory(
                    this.parentTrayIconArea.ProcessHandle,
                    button.ApplicationDefinedValue,
                    out processWindowHandle,
                    (IntPtr)Marshal.SizeOf(typeof(IntPtr)),
                    out numberOfReadBytes);

                // All pointer-size bytes must arrive, for example 4 in a 32-bit process. Anything
                // less gives an empty name.
                if (!success || numberOfReadBytes != Marshal.SizeOf(typeof(IntPtr)))
                {
                    return string.Empty;
                }

                return GetProcessNameFromWindowHandle(processWindowHandle);
            }
        }

        [SuppressMessage(
            "Microsoft.Security",
            "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands",
            Justification = "This call site is trusted.")]
        private string GetProcessNameOfIcon64()
        {
            // Same steps as the 32-bit variant, but with the 64-bit button layout and a 64-bit
            // remote read.
            using (var virtualBufferHandle = SafeVirtualAllocHandle<NativeMethods.ToolbarButton64>.Create(this.parentTrayIconArea.ProcessHandle))
            {
                NativeMethods.SendMessage(
                    this.parentTrayIconArea.WindowHandle,
                    NativeMethods.WindowMessage.ToolbarGetButton,
                    new IntPtr(this.iconId),
                    virtualBufferHandle.BufferPointer);

                NativeMethods.ToolbarButton64 button;
                if (!virtualBufferHandle.ReadMemory(out button))
                {
                    // No process name could be retrieved
                    return string.Empty;
                }

                int numberOfReadBytes;
                IntPtr processWindowHandle;
                // The 64-bit address is passed as low and high 32-bit halves. For example,
                // 0x0000000100002000 is split into low 0x2000 and high 0x1.
                var result = NativeMethods.NtWow64ReadVirtualMemory64(
                    this.parentTrayIconArea.ProcessHandle,
                    new IntPtr((int)button.ApplicationDefinedValue),
                    new IntPtr((int)(button.ApplicationDefinedValue >> 32)),
                    out processWindowHandle,
                    (IntPtr)Marshal.SizeOf(typeof(IntPtr)),
                    IntPtr.Zero,
                    out numberOfReadBytes);

                // A status of 0 means success. As in the 32-bit path, a short read gives an empty
                // name.
                if (result != 0 || numberOfReadBytes != Marshal.SizeOf(typeof(IntPtr)))
                {
                    return string.Empty;
                }

                return GetProcessNameFromWindowHandle(processWindowHandle);
            }
        }

        private bool GetHiddenStateOfIcon32()
        {
            using (var virtualBufferHandle = SafeVirtualAllocHandle<NativeMethods.ToolbarButton>.Create(this.parentTrayIconArea.ProcessHandle))
            {
                NativeMethods.SendMessage(
                        this.parentTrayIconArea.WindowHandle,
                        NativeMethods.WindowMessage.ToolbarGetButton,
                        new IntPtr(this.iconId),
                        virtualBufferHandle.BufferPointer);

                NativeMethods.ToolbarButton button;

                // When the button can't be read, the flags count as 0, so the icon is reported as
                // visible.
                byte stateFlags = virtualBufferHandle.ReadMemory(out button) ? button.StateFlags : (byte)0;

                // Flags 0x0C contain bit 0x08 and give true, while flags 0x04 give false.
                return ((stateFlags & 0x08) != 0);
            }
        }

        private bool GetHiddenStateOfIcon64()
        {
            using (var virtualBufferHandle = SafeVirtualAllocHandle<NativeMethods.ToolbarButton64>.Create(this.parentTrayIconArea.ProcessHandle))
            {
                NativeMethods.SendMessage(
                        this.parentTrayIconArea.WindowHandle,
                        NativeMethods.WindowMessage.ToolbarGetButton,
                        new IntPtr(this.iconId),
                        virtualBufferHandle.BufferPointer);

                NativeMethods.ToolbarButton64 button;

                byte stateFlags = virtualBufferHandle.ReadMemory(out button) ? button.StateFlags : (byte)0;

                return ((stateFlags & 0x08) != 0);
            }
        }

        /// <summary>
        /// Gets the icon's position
        /// </summary>
        /// <returns>
        /// A point in screen coordinates of the icon's middle position.<br/>
        /// Left corner of the screen will result in the point (0,0)
        /// </returns>
        private Point? GetPositionOfIcon()
        {
            using (var virtualBufferHandle = SafeVirtualAllocHandle<NativeMethods.Rectangle>.Create(this.parentTrayIconArea.ProcessHandle))
            {
                // Create returns null when VirtualAllocEx fails, and a using statement accepts a
                // null resource, so this check can be reached.
                if (virtualBufferHandle == null)
                {
                    return null;
                }

                // Fetches the button's bounding rectangle in the toolbar's client coordinates.
                NativeMethods.SendMessage(
                    this.parentTrayIconArea.WindowHandle,
                    NativeMethods.WindowMessage.ToolbarButtonBoundingRectangle,
                    new IntPtr(this.iconId),
                    virtualBufferHandle.BufferPointer);

                NativeMethods.Rectangle boundary;

                if (!virtualBufferHandle.ReadMemory(out boundary))
                {
                    return null;
                }

                // Convert from toolbar client coordinates into screen coordinates.
                int result = NativeMethods.MapWindowPoints(
                    this.parentTrayIconArea.WindowHandle,
                    IntPtr.Zero,
                    ref boundary,
                    2);

                // MapWindowPoints converts the rectangle in place as two points, its two corners,
                // and a return of 0 is treated as failure.
                if (result == 0)
                {
                    return null;
                }

                // The centre is found by adding half of the toolbar's common button size to the
                // top-left corner, not by using the rectangle's own extent. Left 1600, Top 1050
                // and a 24×24 size give (1612, 1062).
                var iconSize = this.parentTrayIconArea.SizeOfIcons;
                return new Point(boundary.Left + (iconSize.X / 2), boundary.Top + (iconSize.Y / 2));
            }
        }

        /// <summary>
        /// Gets the notification area icon's screen position based on the executable name
        /// </summary>
        /// <param name="processName">
        /// Name of the executable to identify the tray icon belonging to a process
        /// </param>
        /// <returns>
        /// A point in screen coordinates of the icon's middle position.<br/>
        /// Left corner of the screen will result in the point (0,0)
        /// </returns>
        public static Point? GetPosition(string processName)
        {
            // The using disposes the list of areas when the search ends, including when the method
            // returns early from inside the loops.
            using (var trayIconAreas = TrayIconArea.GetTrayIconAreas())
            {
                foreach (var trayIconArea in trayIconAreas)
                {
                    foreach (var trayIcon in trayIconArea.GetTrayIcons())
                    {
                        // The comparison is ordinal and case-sensitive. Hidden icons are skipped,
                        // and the first visible match wins: its Position is returned even when it
                        // is null, without trying later matches.
                        if (trayIcon.ProcessName.Equals(processName) && !trayIcon.IsHidden)
                        {
                            return trayIcon.Position;
                        }
                    }
                }
            }

            // This is also reached when no shell tray window exists, because no areas are returned
            // in that case.
            return null;
        }

        /// <summary>
        /// Owns a block of memory committed in another process, sized to hold one T, and frees it
        /// there when the handle is released. The inherited handle value stays zero, so validity is
        /// judged by BufferPointer instead.
        /// </summary>
        private class SafeVirtualAllocHandle<T> : SafeHandle
        where T : struct
        {
            /// <summary>
            /// Borrowed from the area and not disposed here. It is used both to read the buffer and
            /// to free it.
            /// </summary>
            private readonly SafeHandle processHandle;
            private readonly uint bufferSize;

            [SuppressMessage(
                "Microsoft.Security",
                "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands",
                Justification = "This call site is trusted.")]
            private SafeVirtualAllocHandle(IntPtr bufferPointer, uint bufferSize, SafeHandle processHandle)
            : base(IntPtr.Zero, true)
            {
                this.BufferPointer = bufferPointer;
                this.bufferSize = bufferSize;
                this.processHandle = processHandle;
            }

            public override bool IsInvalid
            {
                get { return this.BufferPointer == IntPtr.Zero; }
            }

            public IntPtr BufferPointer { get; private set; }

            [SuppressMessage(
                 "Microsoft.Security",
                 "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands",
                 Justification = "This call site is trusted.")]
            public static SafeVirtualAllocHandle<T> Create(SafeHandle processHandle)
            {
                // The buffer size is the marshalled size of T, so one structure fits exactly.
                var bufferSize = (uint)Marshal.SizeOf(typeof(T));
                var bufferPointer = NativeMethods.VirtualAllocEx(
                    processHandle,
                    IntPtr.Zero,
                    (UIntPtr)bufferSize,
                    NativeMethods.AllocationType.Commit,
                    NativeMethods.MemoryProtection.ReadWrite);
                // A failed allocation gives null rather than an invalid handle, so callers must
                // check for null themselves.
                if (bufferPointer == IntPtr.Zero)
                {
                    return null;
                }

                return new SafeVirtualAllocHandle<T>(bufferPointer, bufferSize, processHandle);
            }

            protected override bool ReleaseHandle()
            {
                // Size 0 together with Release frees the whole region that VirtualAllocEx
                // reserved, as that API requires.
                return NativeMethods.VirtualFreeEx(
                    this.processHandle,
                    this.BufferPointer,
                    new IntPtr(0),
                    NativeMethods.FreeType.Release);
            }

            [SuppressMessage(
                "Microsoft.Security",
                "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands",
                Justification = "This call site is trusted.")]
            public bool ReadMemory(out T value)
            {
                int numberOfBytesRead;
                // The value is always filled from the byte buffer, even after a failed or short
                // read, so only the returned flag tells whether it is meaningful.
                var buffer = new byte[this.bufferSize];
                var success = NativeMethods.ReadProcessMemory(
                    this.processHandle,
                    this.BufferPointer,
                    buffer,
                    (IntPtr)this.bufferSize,
                    out numberOfBytesRead);
                // Pinning keeps the array fixed so PtrToStructure can read from its address. The
                // pin is freed right after the copy.
                var pinnedHandle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
                value = (T)Marshal.PtrToStructure(pinnedHandle.AddrOfPinnedObject(), typeof(T));
                pinnedHandle.Free();
                // The read counts as successful only when the call succeeded and exactly
                // bufferSize bytes arrived.
                return success && numberOfBytesRead == this.bufferSize;
            }
        }
    }
}
