namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    /// <summary>
    /// type of information icons
    /// </summary>
    public enum ScannerInfoIcon
    {
        /// <summary>
        /// None is the default value, so an unset field or property means no icon is shown.
        /// </summary>
        None,
        Optimizing,
        AllCleaned,
        PartlyCleaned,
        Skipped,
        // used by the repair rows (CleanerItem) and the optimize page, missing here
        Fail,
        Success,
        Red,
        Green,
        White
    }
}
