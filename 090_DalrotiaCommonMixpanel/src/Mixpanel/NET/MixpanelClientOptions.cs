using System;

namespace Dalrotia.Common.Mixpanel.Mixpanel.NET
{
    /// <summary>
    /// Available options for customizing the behaviour of the MixpanelClient.
    /// </summary>
    public sealed class MixpanelClientOptions
    {
        /// <summary>
        /// The default timeout period after which a request will give up.
        /// </summary>
        public TimeSpan RequestTimeout { get; set; } = TimeSpan.FromMinutes(1);

        /// <summary>
        /// The maximum number of events to be sent in one batch request.
        /// </summary>
        public uint MaxBatchItems { get; set; } = 50;

        /// <summary>
        /// The url used for Mixpanel requests.
        /// </summary>
        // ReSharper disable once InconsistentNaming
        public Uri MixpanelUrl { get; set; }
    }
}
