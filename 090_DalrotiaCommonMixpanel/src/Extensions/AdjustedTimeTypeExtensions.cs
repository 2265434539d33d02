/*
 * Decides whether an AdjustedTimeType calls for time adjustment: only Default and Postponed return
 * true, every other value false.
 */
using Dalrotia.Common.Mixpanel.Mixpanel.NET.Events;

namespace Dalrotia.Common.Mixpanel.Extensions
{
    internal static class AdjustedTimeTypeExtensions
    {
        public static bool NeedsAdjustment(this AdjustedTimeType adjustedTimeType) =>
            adjustedTimeType == AdjustedTimeType.Default ||
            adjustedTimeType == AdjustedTimeType.Postponed;
    }
}
