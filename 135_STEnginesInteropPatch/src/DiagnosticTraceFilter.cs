namespace ST.Engines.Interop.Patch {

    /// <summary> Defines filters for diagnostic trace when scanning </summary>
    public enum DiagnosticTraceFilter {
        /// <summary> Don't trace messages. </summary>
        NoDiagnosticTrace,
        /// <summary> Trace DPD messages. </summary>
        Dpd,
        /// <summary> Trace PD messages </summary>
        PatchDetection,
        /// <summary> Trace File Tests </summary>
        FileTests,
        /// <summary> Enable tracing for messages </summary>
        All
    }
}
