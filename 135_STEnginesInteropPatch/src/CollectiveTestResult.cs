namespace ST.Engines.Interop.Patch {
    /// <summary> Represents possible results of a test battery </summary>
    public enum CollectiveTestResult {
        /// <summary> No tests were defined </summary>
        NoTestsDefined,
        /// <summary> No tests were applicable </summary>
        NoTestsApplicable,
        /// <summary> All tests passed. </summary>
        AllTestsPassed,
        /// <summary> At least one test failed </summary>
        TestFailed
    }

}
