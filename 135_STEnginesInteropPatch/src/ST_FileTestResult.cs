/*
 * Mirrors a native per-file test record field for field, so its declaration order and 8-byte
 * packing must match the native layout exactly.
 */
using System.Runtime.InteropServices;

namespace ST.Engines.Interop.Patch {
    [StructLayout(LayoutKind.Sequential, Pack = 8, CharSet = CharSet.Unicode)]
    internal struct ST_FileTestResult {
        unsafe internal char* PatchFilePath;
        internal NativeVersion PatchFileVersionNeeded;
        internal NativeVersion PatchFileVersionFound;
        internal byte FileTestAction;
        internal byte PatchFileError;
    }
}
