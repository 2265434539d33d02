/*
 * Mirrors a native pair of string pointers for one registry indicator entry.
 */
using System.Runtime.InteropServices;

namespace ST.Engines.Interop.Patch {
    [StructLayout(LayoutKind.Sequential, Pack = 8, CharSet = CharSet.Unicode)]
    internal struct ST_RegistryIndicator {
        unsafe internal char* InstalledBy;
        unsafe internal char* InstallDate;
    }
}
