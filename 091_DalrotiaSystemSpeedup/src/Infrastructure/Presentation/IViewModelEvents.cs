namespace Dalrotia.SystemSpeedup.Infrastructure.Presentation
{
    /// <summary>
    /// Implemented by page view models that the proxy finds by naming convention. A false result
    /// from OnShowView makes the proxy keep its current page.
    /// </summary>
    public interface IViewModelEvents
    {
        /// <summary>
        /// Method is called when page is about to be shown
        /// Returning <see langword="true"/> means that the page does allows change in page presentation
        /// Returning <see langword="false"/> means that the view model doesn't allow to change the page
        /// </summary>
        /// <returns><see langword="true"/> if page allows change, <see langword="false"/> otherwise</returns>
        bool OnShowView();

        /// <summary>
        /// Method is called when page is about to be hidden
        /// </summary>
        void OnHideView();
    }
}
