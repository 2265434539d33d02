namespace Dalrotia.OE.WinCore.Interface
{
    /// <summary>
    /// The clean installation messages for querying the clean installation state.
    /// </summary>
    public static class CleanInstallationMessages
    {
        public const string CleanInstallationQuery = "DEV.CLEAN_INSTALLATION.QUERY";
        /// <summary>
        /// Both names are plain string constants, so any change must be made on both sides at once.
        /// </summary>
        public const string CleanInstallationTrue = "DEV.CLEAN_INSTALLATION.TRUE";
    }
}
