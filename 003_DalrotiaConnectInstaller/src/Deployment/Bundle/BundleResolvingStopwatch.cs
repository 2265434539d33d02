/*
 * Times how long resolving a bundle takes and sends the result as a telemetry event. StartNew
 * begins timing; ReportTime stops it and tracks the duration in whole seconds, plus the message of
 * an optional exception and of its inner exception.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Dalrotia.Connect.Installer.Telemetry;

namespace Dalrotia.Connect.Installer.Deployment.Bundle
{
    public class BundleResolvingStopwatch
    {
        private readonly Stopwatch stopwatch;

        private BundleResolvingStopwatch(Stopwatch stopwatch)
        {
            this.stopwatch = stopwatch;
        }

        public static BundleResolvingStopwatch StartNew()
        {
            return new BundleResolvingStopwatch(Stopwatch.StartNew());
        }

        public void ReportTime(Exception exception = null)
        {
            stopwatch.Stop();
            TrackTime(exception);
        }

        private void TrackTime(Exception exception)
        {
            var dictionary = new Dictionary<string, object>
            {
                { "Duration", (int) Math.Round(stopwatch.Elapsed.TotalSeconds, MidpointRounding.AwayFromZero) },
                {  "Exception Message", exception?.Message },
                {  "Inner Exception Message", exception?.InnerException?.Message },
            };
            // The returned task is not awaited here.
            Tracker.Instance.TrackEventAsync("Connect Installer Bundle Resolve", dictionary);
        }
    }
}
