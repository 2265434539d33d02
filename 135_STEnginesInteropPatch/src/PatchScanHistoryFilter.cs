namespace ST.Engines.Interop.Patch {

    /// <summary> Defines the level of detail by install state that will be included in scan results. </summary>
    public enum PatchScanHistoryFilter {
        /// <summary> Report patches that are missing. </summary>
        MissingOnly = -1,
        /// <summary>
        /// MissingOnly is -1, so this member is 0 and the members after it count up from there.
        /// Inserting a member here would shift every later value.
        /// </summary>
        MissingExplicit,
        /// <summary> Report patches that are explicitly replaced by other patches. </summary>
        ExplicitOnly,
        /// <summary> Report patches that are missing, and any replacement patches that are missing. </summary>
        MissingWithReplaced,
        /// <summary> Report patches that are missing, and replacement patches that are explicitly replaced by them. </summary>
        MissingExplicitWithReplaced,
        /// <summary> Report full patch history (everything with installation state InstallStateNotMissing). </summary>
        NotMissing,
        /// <summary> Report all applicable patches (everything but superseded patches). </summary>
        Everything
    }
}
