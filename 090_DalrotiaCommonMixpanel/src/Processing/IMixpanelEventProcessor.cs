using System;
using System.Collections.Generic;
using Dalrotia.Common.Mixpanel.Mixpanel.NET.Events;

namespace Dalrotia.Common.Mixpanel.Processing
{
    /// <summary>
    /// Interface of mixpanel event processors.
    /// </summary>
    interface IMixpanelEventProcessor : IDisposable
    {
        /// <summary>
        /// Event published at the completion of queue processing.
        /// </summary>
        event EventHandler ProcessingCompleted;

        /// <summary>
        /// Asynchronously processes the specified event.
        /// </summary>
        /// <param name="event">The event.</param>
        void ProcessAsync(MixpanelEvent @event);

        /// <summary>
        /// Asynchronously processes untracked data.
        /// </summary>
        /// <param name="additionalProperties">The class additional info.</param>
        void ProcessUntrackedAsync(IDictionary<string, object> additionalProperties);

        /// <summary>
        /// Asynchronously processes untracked data.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <param name="additionalProperties">The additional properties.</param>
        void ProcessUntrackedAsync(string file, IDictionary<string, object> additionalProperties);
    }
}
