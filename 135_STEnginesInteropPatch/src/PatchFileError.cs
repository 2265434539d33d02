namespace ST.Engines.Interop.Patch {

    /// <summary> Represents possible errors during file detection. </summary>
    public enum PatchFileError {
        /// <summary>
        /// The serializer writes these values as unsigned numbers in FileDetection, so their order
        /// is fixed.
        /// </summary>
        None,
        FileNotFound,
        FileNotAccessible,
        ChecksumInvalid,
        InvalidVersionData,
        UnrecoverableError
    }
}
