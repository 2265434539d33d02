/*
 * Event tracker whose additional properties default to null; it is IDisposable, so its owner
 * should dispose it.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Tracking
{
    public interface IMixpanelEventTracker : IDisposable
    {
        void TrackAsync(string eventName, IDictionary<string, object> additionalEventProperties = null);
    }
}
