/*
 * Mirrors one native applicable service-pack record, using the same ST_PatchSpecifier field type
 * as ST_ReportablePatch.
 */
using System.Runtime.InteropServices;

namespace ST.Engines.Interop.Patch {
    [StructLayout(LayoutKind.Sequential, Pack = 8, CharSet = CharSet.Unicode)]
    internal struct ST_ReportableServicePack {
        internal ST_PatchSpecifier PatchSpecifier;
        unsafe internal char* ServicePackName;
        internal int ServicePackOrdinal;
    }
}
