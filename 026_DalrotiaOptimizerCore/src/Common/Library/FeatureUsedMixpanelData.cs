/*
 * Carries one event name plus a single key and value, as filled in by FeatureUsedTracker.
 */
namespace Dalrotia.Optimizer.Core.Common.Library
{
    public class FeatureUsedMixpanelData
    {
        public string EventName { get; set; }
        public string EventKey { get; set; }
        public string EventValue { get; set; }
    }
}
