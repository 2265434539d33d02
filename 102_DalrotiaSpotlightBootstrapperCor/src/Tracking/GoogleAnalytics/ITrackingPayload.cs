/*
 * Converts a tracking payload into a V4 Payload request, returned as a Maybe that can be empty.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Tracking.GoogleAnalytics
{
    using Dalrotia.Functional;
    using Dalrotia.Spotlight.Bootstrapper.Core.Tracking.GoogleAnalytics.V4;

    internal interface ITrackingPayload
    {
        Maybe<Payload> ToV4Request();
    }
}
