namespace ST.Engines.Interop.Patch {
    /// <summary> Represents the type of patch. </summary>
    public enum PatchType {
        /// <summary>
        /// These values are bit flags and can be combined, with 0x10 left unused. Unknown is -1,
        /// which has every bit set.
        /// </summary>
        Unknown = -1, // PatchTypeUnknown
        SecurityPatches = 0x00000001, // PatchTypeSecurityPatches
        SoftwareDistribution = 0x00000002, // PatchTypeSoftwareDistribution
        SecurityTools = 0x00000004, // PatchTypeSecurityTools
        NonSecurityPatches = 0x00000008, // PatchTypeNonSecurityPatches
        CustomActions = 0x00000020, // PatchTypeCustomActions
    }
}
