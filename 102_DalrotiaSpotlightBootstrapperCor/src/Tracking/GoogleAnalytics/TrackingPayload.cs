/*
 * Builds the GA4 install-success payload from the tracking id in the setup file name info. The id
 * is parsed by TrackingIdInfo.Create. The result is None if the parse gives nothing, or if the
 * client id, session id or session number is missing. Otherwise it holds a single
 * spotlight_install_successful event carrying the session data and the current download source.
 */
using Dalrotia.Functional;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Core.Tracking.GoogleAnalytics.V4;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Tracking.GoogleAnalytics
{
    [ExportEx(typeof(ITrackingPayload))]
    internal class TrackingPayload : ITrackingPayload
    {
        private readonly ISetupFileNameInfoProvider _fileNameInfo;
        private readonly IDownloadSourceProvider _downloadSourceProvider;

        public TrackingPayload(
            ISetupFileNameInfoProvider fileNameInfo,
            IDownloadSourceProvider downloadSourceProvider)
        {
            _fileNameInfo = fileNameInfo;
            _downloadSourceProvider = downloadSourceProvider;
        }

        public Maybe<Payload> ToV4Request()
        {
            // The ?. passes a null tracking id to Create when there is no setup file name info.
            var id = TrackingIdInfo.Create(_fileNameInfo.SetupFileNameInfo?.TrackingId);
            return id.Match(
                info =>
                {
                    return HasRequiredComponents(info)
                        ? Maybe.Some(CreatePayload(info))
                        : Maybe<Payload>.None;
                },
                () => Maybe<Payload>.None);
        }

        /// <summary>
        /// All three parts must be non-null. An empty string still passes this check.
        /// </summary>
        private static bool HasRequiredComponents(TrackingIdInfo info)
        {
            return info.ClientId != null
                && info.SessionId != null
                && info.SessionNumber != null;
        }

        /// <summary>
        /// The download source is read here, each time a payload is built.
        /// </summary>
        private Payload CreatePayload(TrackingIdInfo info)
        {
            // NonPersonalizedAds is not set, so it stays false.
            return new Payload(
                info.ClientId,
                new Event("spotlight_install_successful", new EventParams
                {
                    SessionId = info.SessionId,
                    DownloadSource = _downloadSourceProvider.GetDownloadSource(),
                    SessionNumber = info.SessionNumber
                }));
        }
    }
}
