/*
 * Mirrors one native product record inside a machine result, holding identity GUIDs, detected
 * service-pack data and three nested arrays of patch and service-pack records.
 */
using System;
using System.Runtime.InteropServices;

namespace ST.Engines.Interop.Patch {
    /// <summary>
    /// Sequential layout with Pack = 8 places fields in declaration order with native alignment, so
    /// adding, removing or reordering a field shifts every later offset.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8, CharSet = CharSet.Unicode)]
    internal struct ST_ProductResult {
        internal uint Id;
        internal Guid Uid;
        internal short IsOperatingSystem;
        internal short IgnoreThisProduct;
        internal short IsCustomProduct;
        internal ushort ProductRegion;
        internal uint DetectedSPOrdinal;
        internal Guid LatestServicePackUid;
        internal uint CategoryId;
        unsafe internal char* ProductName;
        unsafe internal char* DetectedServicePackName;
        internal Guid DetectedServicePackUid;
        unsafe internal char* InstanceName;
        internal NativeArray<ST_ReportablePatch> MissingPatches;
        internal NativeArray<ST_ReportablePatch> NotMissingAndInstalledPatches;
        internal NativeArray<ST_ReportableServicePack> ApplicableServicePacks;
        internal short IsDetectedServicePackLatest;
    }
}
