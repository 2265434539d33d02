/*
 * Reports the tracking service as always available; the change event is declared but never raised
 * here.
 */
using System;
using Dalrotia.Common.Mixpanel;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Tracking
{
    public class MixpanelAvailabilityMonitor : IMixpanelAvailabilityMonitor
    {
        public event EventHandler<EventArgs> AvailabilityChanged;

        public bool IsAvailable { get; } = true;
    }
}
