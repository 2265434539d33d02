using System;

namespace Dalrotia.SystemSpeedup.Infrastructure.Presentation
{
    /// <summary>
    /// Class for the event arguments of select request event.
    /// </summary>
    public class SelectRequestArgs : EventArgs
    {
        /// <summary>
        /// Constructs arguments from given view id value.
        /// </summary>
        /// <param name="viewId">View Id.</param>
        public SelectRequestArgs(object viewId)
        {
            // ViewId is held as passed, so a null id is kept as is. IsHandled starts false; a
            // handler sets it to mark the request as intercepted.
            ViewId = viewId;
        }

        /// <summary>
        /// Gets or sets a Boolean value indicating whether the event is handled.
        /// </summary>
        public bool IsHandled { get; set; }

        /// <summary>
        /// Gets view Id of the request.
        /// </summary>
        public object ViewId { get; set; }
    }
}
