namespace Dalrotia.Optimizer.UI.ShellExtension {
    /// <summary>
    /// The comments describe which files each mode moves.
    /// </summary>
    public enum ConsolidationType {
        TotalDesktop,       // Move all special folder files, independant from file type or file usage time.
        Images,             // Only move files of image type
        Documents,          // Only move documents
        Created,            // Only move files unused according creation date
        Accessed,           // Only move files unused according to last access date
        /// <summary>
        /// Has no matching menu entry in the shell extension.
        /// </summary>
        Custom
    }

    /// <summary>
    /// Selects which file timestamp is compared against the day limit.
    /// </summary>
    public enum TimeCategory {
        OldCreated,
        OldAccessed
    }
}
