using Dalrotia.Common.Mixpanel.Mixpanel.NET;
using Dalrotia.Common.Mixpanel.Mixpanel.NET.Events;

namespace Dalrotia.Common.Mixpanel.Processing
{
    /// <summary>
    /// Interface for mixpanel event senders.
    /// </summary>
    interface IMixpanelEventSender
    {
        /// <summary>
        /// Gets or sets a value indicating whether the event tracker is enabled.
        /// </summary>
        bool EventTrackerEnabled { get; set; }

        /// <summary>
        /// Sends the specified events and returns the mixpanel client response.
        /// </summary>
        /// <param name="events">The events.</param>
        /// <returns>Mixpanel client response.</returns>
        MixpanelHttpResponse Send(params MixpanelEvent[] events);
    }
}
