/*
 * Mirrors one native machine record, the root of a result tree whose ProductResults array holds
 * ST_ProductResult entries, each with its own patch arrays.
 */
using System.Runtime.InteropServices;

namespace ST.Engines.Interop.Patch {
    [StructLayout(LayoutKind.Sequential, Pack = 8, CharSet = CharSet.Unicode)]
    internal struct ST_MachineResult {
        unsafe internal char* Name;
        internal NativeBlob IPAddress;
        unsafe internal char* DomainName;
        internal short IsServer;
        internal uint MachineType;
        internal uint ScanResultCode;
        unsafe internal char* ScanResultNote;
        internal NativeArray<ST_ProductResult> ProductResults;
    }
}
