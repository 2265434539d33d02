/*
 * Tracks the event for a successful install.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Tracking.GoogleAnalytics
{
    internal interface IGoogleAnalyticsEventTracker
    {
        void InstallSuccess();
    }
}
