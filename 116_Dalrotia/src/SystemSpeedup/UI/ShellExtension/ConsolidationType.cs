namespace Dalrotia.SystemSpeedup.UI.ShellExtension
{
    /// <summary>
    /// Members are used by ordinal, so reordering changes any persisted or switched-on value.
    /// </summary>
    public enum ConsolidationType 
    {
        /// <summary>
        /// Total desktop
        /// </summary>
        TotalDesktop,

        /// <summary>
        /// Images
        /// </summary>
        Images,

        /// <summary>
        /// Documents
        /// </summary>
        Documents,

        /// <summary>
        /// Created
        /// </summary>
        Created,

        /// <summary>
        /// Accessed
        /// </summary>
        Accessed,

        /// <summary>
        /// Custom
        /// </summary>
        Custom

    }
}
