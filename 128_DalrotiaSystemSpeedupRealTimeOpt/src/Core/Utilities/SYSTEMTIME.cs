/*
 * Managed mirror of the native SYSTEMTIME structure: eight 16-bit fields, 16 bytes in all, passed
 * to native calls.
 */
using System.Runtime.InteropServices;

namespace Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.Utilities
{
    /// <summary>
    /// Sequential layout keeps fields in declaration order, so reordering them breaks the native
    /// mapping.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SYSTEMTIME
    {
        [MarshalAs(UnmanagedType.U2)]
        public ushort Year;

        [MarshalAs(UnmanagedType.U2)]
        public ushort Month;

        [MarshalAs(UnmanagedType.U2)]
        public ushort DayOfWeek;

        [MarshalAs(UnmanagedType.U2)]
        public ushort Day;

        [MarshalAs(UnmanagedType.U2)]
        public ushort Hour;

        [MarshalAs(UnmanagedType.U2)]
        public ushort Minute;

        [MarshalAs(UnmanagedType.U2)]
        public ushort Second;

        [MarshalAs(UnmanagedType.U2)]
        public ushort Milliseconds;
    }
}
