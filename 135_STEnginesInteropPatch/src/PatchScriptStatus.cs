namespace ST.Engines.Interop.Patch {

    /// <summary> Represents the status of a script-based scan. </summary>
    /// <seealso cref="ST.Engines.Interop.Patch.PatchDetectionTestResults.ScriptTestResult"/>
    public enum PatchScriptStatus {
        /// <summary> No script is used to detect the patch. </summary>
        NoScript,

        /// <summary> Script is used to detect the patch, but the patch doesn't apply to the product. </summary>
        DoesNotApply,

        /// <summary> Script is used to detect the patch, and the patch applies to the product. </summary>
        Applies,

        /// <summary> The patch is missing. </summary>
        Missing,

        /// <summary> The patch is not missing. </summary>
        NotMissing,

        /// <summary> The patch is installed. </summary>
        Installed,

        /// <summary> An old/deprecated script enum result constant. Not used any more. </summary>
        ReplaceRegTests
    }
}
