namespace Dalrotia.SystemSpeedup.UI.Views
{
    using Dalrotia.SystemSpeedup.UI.Views.User_Controls;

    /// <summary>
    /// All behaviour comes from DonePage; this subclass only gives the page its own type.
    /// </summary>
    public class EmptyFileFinderDone : DonePage
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="EmptyFileFinderDone" /> class.
        /// </summary>
        public EmptyFileFinderDone()
        {
        }

        #endregion
    }
}
