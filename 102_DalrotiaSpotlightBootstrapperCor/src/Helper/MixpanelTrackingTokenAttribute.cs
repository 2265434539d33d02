/*
 * Holds a tracking token string, which TrackingOptions reads back from the TrackingProject enum
 * field this attribute decorates.
 */
using System;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    public class MixpanelTrackingTokenAttribute : Attribute
    {
        public string TrackingToken { get; set; }

        public MixpanelTrackingTokenAttribute(string trackingToken)
        {
            TrackingToken = trackingToken;
        }
    }
}
