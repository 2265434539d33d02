/*
 * This adds a public entry point to the tracker that stores unsent events in a folder under the
 * common application data folder. It also hooks an availability monitor that triggers resending
 * those events. The public constructor builds a MixpanelEventTrackerBuilder with default options,
 * a named trace logger and a new sampling strategy. It then forwards the builder's parts to the
 * main constructor through a private one. From then on, each availability change that finds
 * Mixpanel reachable while tracking is enabled starts processing of the untracked events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Dalrotia.Common.Mixpanel.Logging;
using Dalrotia.Common.Mixpanel.Processing;

namespace Dalrotia.Common.Mixpanel
{
    /// <summary>
    /// The form the VPN client builds: events are stored under CommonApplicationData, and whenever
    /// the availability monitor reports Mixpanel reachable again, the stored events are resent.
    /// </summary>
    internal sealed partial class MixpanelEventTracker
    {
        private IMixpanelAvailabilityMonitor _availabilityMonitor;

        public MixpanelEventTracker(string trackingToken, string distinctId, IMixpanelAvailabilityMonitor availabilityMonitor, IDictionary<string, object> commonProperties)
            : this(trackingToken, distinctId, commonProperties, new MixpanelEventTrackerBuilder(
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Dalrotia", "Telemetry", "UnsentEvents"),
                new MixpanelClientOptionsFactory(), LoggerFacade.GetLogger("MixpanelEventTracker"), null, new SamplingStrategy()))
        {
            _availabilityMonitor = availabilityMonitor;
            // The subscription gives the monitor a reference to this tracker through the handler.
            // The monitor therefore keeps the tracker reachable for as long as the monitor itself
            // lives.
            _availabilityMonitor.AvailabilityChanged += OnAvailabilityChanged;
        }

        /// <summary>
        /// This only unpacks the builder's fields into the main constructor's parameters, so the
        /// builder lets the public constructor build every dependency in one expression.
        /// </summary>
        private MixpanelEventTracker(string trackingToken, string distinctId, IDictionary<string, object> commonProperties, MixpanelEventTrackerBuilder builder)
            : this(trackingToken, distinctId, commonProperties, builder._mixpanelEventSender, builder._eventProcessor, builder._serverTimeProvider, builder._thread, builder._eventStorage, builder._samplingStrategy)
        {
        }

        private void OnAvailabilityChanged(object sender, EventArgs e)
        {
            // Both checks are needed: a change to unavailable does nothing, and a disabled tracker
            // does not resend even when Mixpanel becomes reachable.
            if (_availabilityMonitor.IsAvailable && EventTrackerEnabled)
            {
                MixpanelEventProcessor.ProcessUntrackedAsync(null);
            }
        }
    }
}
