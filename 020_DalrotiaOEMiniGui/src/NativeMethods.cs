// The Win32 calls TrayIcon and TrayIconArea make to find the tray icon in the shell's
// notification-area toolbar (first commit lacks them). Windows is the host here: these are plain declarations.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Dalrotia.OE.MiniGui
{
    /// <summary>
    /// P/Invoke declarations for finding windows, querying toolbar buttons through messages, and
    /// allocating or reading memory in another process.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// Callback for EnumChildWindows; returning false stops the enumeration.
        /// </summary>
        public delegate bool EnumWindowsProc(IntPtr windowHandle, IntPtr parameter);

        /// <summary>
        /// SendMessage takes its message as this enum, so any other toolbar message needs a member
        /// added here.
        /// </summary>
        public enum WindowMessage : uint
        {
            ToolbarGetButton = 0x417,
            ToolbarButtonCount = 0x418,
            ToolbarButtonBoundingRectangle = 0x41D,
            ToolbarButtonGetButtonSize = 0x43A
        }

        [Flags]
        public enum ProcessAccessRights : uint
        {
            All = 0x001F0FFF
        }

        /// <summary>
        /// These single-member enums are the allocation, protection and free types for committing a
        /// read-write block in another process with VirtualAllocEx and releasing it with
        /// VirtualFreeEx.
        /// </summary>
        public enum AllocationType : uint
        {
            Commit = 0x1000
        }

        public enum MemoryProtection : uint
        {
            ReadWrite = 0x04
        }

        public enum FreeType : uint
        {
            Release = 0x8000
        }

        /// <summary>TBBUTTON as a 32-bit process lays it out.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct ToolbarButton
        {
            /// <summary>
            /// The IntPtr fields take the calling process's pointer size, so this layout matches a
            /// 32-bit target only when the caller is also 32-bit.
            /// </summary>
            public int BitmapIndex;
            public int CommandId;
            public byte StateFlags;
            public byte Style;
            public byte Reserved1;
            public byte Reserved2;
            public IntPtr ApplicationDefinedValue;
            public IntPtr StringIndex;
        }

        /// <summary>TBBUTTON as a 64-bit process lays it out.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct ToolbarButton64
        {
            public int BitmapIndex;
            public int CommandId;
            public byte StateFlags;
            public byte Style;
            /// <summary>
            /// Six reserved bytes after the two one-byte fields bring the offset to 4 + 4 + 1 + 1 +
            /// 6 = 16, where the first 8-byte field starts.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] Reserved;
            /// <summary>
            /// ulong keeps these fields 8 bytes wide even in a 32-bit caller.
            /// </summary>
            public ulong ApplicationDefinedValue;
            public ulong StringIndex;
        }

        /// <summary>
        /// Edges in pixels, laid out as two points, so MapWindowPoints with pointCount 2 converts
        /// both corners.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Rectangle
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        /// <summary>
        /// The meaning of wParam, lParam and the returned value depends on the message sent.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr windowHandle, WindowMessage message, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindow(string className, string windowName);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindowEx(IntPtr parent, IntPtr childAfter, string className, string windowName);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool EnumChildWindows(IntPtr parent, EnumWindowsProc callback, IntPtr parameter);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int GetClassName(IntPtr windowHandle, StringBuilder className, int maxCount);

        /// <summary>
        /// Returns the window's thread id; the owning process id comes back through the out
        /// parameter.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern uint GetWindowThreadProcessId(IntPtr windowHandle, out uint processId);

        [DllImport("user32.dll")]
        public static extern int MapWindowPoints(IntPtr from, IntPtr to, ref Rectangle points, uint pointCount);

        /// <summary>
        /// Returns IntPtr.Zero on failure; SetLastError lets Marshal.GetLastWin32Error report the
        /// cause.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr OpenProcess(ProcessAccessRights access, bool inheritHandle, uint processId);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr VirtualAllocEx(SafeHandle process, IntPtr address, UIntPtr size, AllocationType allocationType, MemoryProtection protection);

        /// <summary>
        /// With FreeType.Release, Windows requires size to be zero and frees the whole block
        /// VirtualAllocEx reserved.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool VirtualFreeEx(SafeHandle process, IntPtr address, IntPtr size, FreeType freeType);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ReadProcessMemory(SafeHandle process, IntPtr address, byte[] buffer, IntPtr size, out int bytesRead);

        /// <summary>
        /// Unlike the byte-array overload above, this one reads a single pointer-sized value into
        /// buffer.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ReadProcessMemory(SafeHandle process, IntPtr address, out IntPtr buffer, IntPtr size, out int bytesRead);

        /// <summary>A 32-bit process reading a 64-bit one: the 64-bit address and size are passed as low and high halves.</summary>
        [DllImport("ntdll.dll")]
        public static extern int NtWow64ReadVirtualMemory64(SafeHandle process, IntPtr addressLow, IntPtr addressHigh, out IntPtr buffer, IntPtr sizeLow, IntPtr sizeHigh, out int bytesRead);
    }

    /// <summary>Facts about the running Windows that the tray-icon lookup needs.</summary>
    internal static class WindowsInfo
    {
        /// <summary>
        /// Environment.Is64BitOperatingSystem is true for a 32-bit process on 64-bit Windows too,
        /// so it tells the caller whether 64-bit layouts can be in play whatever its own bitness.
        /// </summary>
        public static bool Is64BitOperatingSystem() => Environment.Is64BitOperatingSystem;
    }
}
