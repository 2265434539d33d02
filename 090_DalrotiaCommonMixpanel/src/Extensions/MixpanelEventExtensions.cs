/*
 * Builds an error event that stands in for a given event: same token, distinct id and client time,
 * a dash-free new GUID string as third argument, and the fixed error name. Its properties hold the
 * original name and only its property keys, not their values, and AdjustedTime is set to null.
 */
using System;
using System.Collections.Generic;
using Dalrotia.Common.Mixpanel.Mixpanel.NET.Events;

namespace Dalrotia.Common.Mixpanel.Extensions
{
    internal static class MixpanelEventExtensions
    {
        public static String MixpanelErrorName => "Mixpanel error";

        public static MixpanelEvent ToErrorEvent
        (
            this MixpanelEvent @event
        ) =>
            new MixpanelEvent
            (
                @event.TrackingToken,
                @event.DistinctId,
                Guid.NewGuid().ToString("N"),
                MixpanelErrorName,
                @event.ClientTime,
                new Dictionary<string, object>
                {
                    {"Event name", @event.Name},
                    {"Event properties", @event.Properties.Keys}
                }
            ) {AdjustedTime = null};
    }
}
