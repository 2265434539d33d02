/*
 * Tracking project, token and telemetry id, where TrackingProject gives DEV the explicit value 0
 * and PROD the value 1.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Tracking
{
    public interface ITrackingOptions
    {
        TrackingProject TrackingProject { get; }
        
        string TrackingToken { get; }

        string TelemetryId { get; }
    }

    public enum TrackingProject
    {
        DEV = 0,
        PROD = 1
    }
}
