/*
 * Mirrors one native patch record, as stored in a product's missing and installed patch arrays,
 * with specifier, install-state and detection-test fields inline.
 */
using System.Runtime.InteropServices;

namespace ST.Engines.Interop.Patch {
    [StructLayout(LayoutKind.Sequential, Pack = 8, CharSet = CharSet.Unicode)]
    internal struct ST_ReportablePatch {
        internal ST_PatchSpecifier PatchSpecifier;
        unsafe internal char* PatchName;
        unsafe internal char* BulletinName;
        unsafe internal char* QNumber;
        internal short IsRescanItem;
        internal long DeployId;
        internal short IsCustomPatch;
        internal ushort Severity;
        internal short IsReplacedByAnotherPatch;
        internal ST_InstallStateDesc InstallStateDesc;
        internal ST_PatchDetectionTestResults PatchDetectionTestResults;
        /// <summary>
        /// Both indicator arrays hold ST_RegistryIndicator records, which form the leaves of the
        /// result tree.
        /// </summary>
        internal NativeArray<ST_RegistryIndicator> SystemPatchRegistryIndicator;
        internal NativeArray<ST_RegistryIndicator> CalvavexPatchRegistryIndicator;
    }
}
