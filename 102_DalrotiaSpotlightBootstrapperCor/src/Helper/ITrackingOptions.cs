/*
 * Tracking project choices with explicit values 0 to 3, where only DEV and PROD carry a
 * MixpanelTrackingToken attribute; ITrackingOptions exposes the selected project along with a
 * tracking token and a telemetry id.
 */
using Dalrotia.Spotlight.Bootstrapper.Core.Tracking;
using Dalrotia.Spotlight.Bootstrapper.Logging;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    public enum TrackingProject
    {
        [MixpanelTrackingToken("MIXPANEL_DEV_PROJECT_TOKEN")]
        DEV = 0,
        [MixpanelTrackingToken("MIXPANEL_PROD_PROJECT_TOKEN")]
        PROD = 1,
        None = 2,
        Test = 3
    }

    public interface ITrackingOptions
    {
        TrackingProject TrackingProject { get; }

        string TrackingToken { get; }

        string TelemetryId { get; }


    }
}
