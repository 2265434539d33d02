namespace Dalrotia.SystemSpeedup.UI.Views
{
    using Dalrotia.SystemSpeedup.UI.Views.User_Controls;

    /// <summary>
    /// All behaviour comes from DonePage; this subclass only gives the page its own type.
    /// </summary>
    public class LargeFolderFinderCompressDone : DonePage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LargeFolderFinderCompressDone"/> class.
        /// </summary>
        public LargeFolderFinderCompressDone()
        {
        }
    }
}
