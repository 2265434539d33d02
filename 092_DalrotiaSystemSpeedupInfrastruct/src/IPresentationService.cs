namespace Dalrotia.SystemSpeedup.Infrastructure.Presentation
{
    /// <summary>
    /// Interface for service of managing presentation components.
    /// Handles user action requests and events.
    /// </summary>
    public interface IPresentationService
    {
        /// <summary>
        /// Selects the view with the given id on behalf of the sender.
        /// </summary>
        /// <param name="sender">Sender of the view request.</param>
        /// <param name="viewId">View id.</param>
        void SelectView(object sender, object viewId);
        
        /// <summary>
        /// Event raised when a view request received to select an other view
        /// other than the current selected one.
        /// </summary>
        event OnViewSelectRequest OnViewSelectRequest;

        /// <summary>
        /// Event raised when a view is succesfully selected.
        /// </summary>
        event OnViewSelected OnViewSelected;

        /// <summary>
        /// Request to close the main window.
        /// </summary>
        void CloseMainWindow();

        /// <summary>
        /// Shows a message to the user.
        /// </summary>
        /// <param name="message">Message to be shown.</param>
        /// <param name="header">Message header.</param>
        void ShowMessage(string message, string header);
    }
}
