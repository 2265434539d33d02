/*
 * Reports the outcome of a Spotlight evaluation as one analytics event whose properties mirror the
 * snapshot and the install decision. The parameterless constructor used for composition binds to
 * the shared OE tracker; the internal one accepts any tracker.
 */
using IEventTracker = Dalrotia.Mixpanel.IEventTracker;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Dalrotia.Mixpanel;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost.SpotlightRollout
{
    [Export(typeof(ISpotlightConditionsTracker))]
    public class SpotlightConditionsTracker : ISpotlightConditionsTracker
    {
        private readonly IEventTracker eventTracker;

        public SpotlightConditionsTracker()
            : this(OeMixpanelEventTracker.Instance)
        {
        }

        internal SpotlightConditionsTracker(IEventTracker eventTracker)
        {
            this.eventTracker = eventTracker;
        }

        public void Track(SpotlightEvaluationData spotlightEvaluationData, bool shouldInstallSpotlight)
        {
            // The OS version is cut to three components, so 6.1.7601.65536 is reported as
            // "6.1.7601".
            var data = new Dictionary<string, object>
            {
                {"Evaluation OS Version", spotlightEvaluationData.OsVersion.ToString(3)},
                {"Evaluation OS Type", spotlightEvaluationData.OsType},
                {"Installing Spotlight", shouldInstallSpotlight},
                {"Is SHA2 Supported", spotlightEvaluationData.IsSha2Supported},
            };

            // The returned call is neither awaited nor inspected, so Track returns without waiting
            // for delivery.
            eventTracker.TrackEventAsync("Launcher Spotlight Evaluation Finished", data);
        }
    }
}
