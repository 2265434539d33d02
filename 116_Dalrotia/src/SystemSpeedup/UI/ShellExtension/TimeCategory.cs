namespace Dalrotia.SystemSpeedup.UI.ShellExtension
{
    /// <summary>
    /// Order matters for any code relying on the ordinal value.
    /// </summary>
    public enum TimeCategory
    {
        /// <summary>
        /// Old created
        /// </summary>
        OldCreated,

        /// <summary>
        /// Old accessed
        /// </summary>
        OldAccessed
    }
}
