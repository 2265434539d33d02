namespace ST.Engines.Interop.Patch {

    /// <summary> Represents a patch installation state. </summary>
    public enum InstallState {

        /// <summary> No tests were performed. </summary>
        InstallStateNoTestsDone,

        /// <summary> The patch is installed. </summary>
        Installed, // InstallStateInstalled

        /// <summary> The patch is not missing. Deemed initially not missing. </summary>
        NotMissing, // InstallStateNotMissing

        /// <summary> The patch is missing. </summary>
        Missing // InstallStateMissing
    }
}
