/*
 * Event data for a view-selection request, holding the requested view id and a settable handled
 * flag.
 */
using System;

namespace Dalrotia.GameBooster.Infrastructure.Presentation
{
    public class SelectRequestArgs : EventArgs
    {
        public SelectRequestArgs(object viewId)
        {
            ViewId = viewId;
        }
        public bool IsHandled { get; set; }
        public object ViewId { get; set; }
    }
}
