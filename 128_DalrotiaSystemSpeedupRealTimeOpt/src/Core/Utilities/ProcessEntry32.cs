/*
 * Managed mirror of the native process entry filled in while walking a process snapshot, carrying
 * pid, parent pid, thread count and executable name.
 */
using System;
using System.Runtime.InteropServices;

namespace Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.Utilities
{
    public struct ProcessEntry32
    {
        /// <summary>
        /// Holds the structure's size in bytes, which the native walk expects to be set.
        /// </summary>
        public uint Size;
        public uint Usage;
        public uint ID;
        public IntPtr DefaultHeapID;
        public uint ModuleID;
        public uint Threads;
        public uint ParentProcessID;
        public int PriorityClassBase;
        public uint Flags;
        /// <summary>
        /// Fixed 260-character buffer, so longer names are cut.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string ExeFilename;
    }
}
