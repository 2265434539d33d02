using System;

namespace Dalrotia.SystemSpeedup.Infrastructure.Presentation
{
    /// <summary>
    /// Delegate for the event raised on view select request.
    /// </summary>
    /// <param name="sender">The sender of the event.</param>
    /// <param name="e">Event arguments.</param>
    public delegate void OnViewSelectRequest(object sender, SelectRequestArgs e);

    /// <summary>
    /// Delegate for the view selected event.
    /// </summary>
    /// <param name="sender">Select request sender.</param>
    /// <param name="viewId">View id of the selected view.</param>
    public delegate void OnViewSelected(object sender, object viewId);
}
