/*
 * Builds the Mixpanel payload for a used feature: a fixed event name and key, with the feature's
 * enum name lower-cased with invariant culture as the value.
 */
using System;

namespace Dalrotia.Optimizer.Core.Common.Library
{
    public static class FeatureUsedTracker
    {
        public static FeatureUsedMixpanelData GetMixpanelData(FeatureUsedFeature feature)
        {
            return new FeatureUsedMixpanelData
            {
                EventName="ActiveProduct",
                EventKey="Section",
                EventValue= feature.ToString().ToLowerInvariant()
            };
        }        
    }
}
