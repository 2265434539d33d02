namespace Dalrotia.SystemSpeedup.UI.Views
{
    using Dalrotia.SystemSpeedup.UI.Views.User_Controls;

    /// <summary>
    /// All behaviour comes from ProgressPage; this subclass only gives the page its own type.
    /// </summary>
    public class LargeFolderFinderCompress : ProgressPage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LargeFolderFinderCompress"/> class.
        /// </summary>
        public LargeFolderFinderCompress()
        {
        }
    }
}
