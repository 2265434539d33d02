/*
 * Sends uninstall feedback to the AARRR client, but only after tracking has been allowed. The flag
 * starts false and only AllowTracking sets it, so feedback given before that call is dropped
 * without a log line. Once tracking is allowed, backend data must also be non-empty. The builder
 * then turns the reason, index and comments into a payload for the client to post.
 */
using Dalrotia.Spotlight.Bootstrapper.Logging;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Tracking.Aarrr
{
    [ExportEx(typeof(IAarrrEventTracker))]
    internal sealed class AarrrEventTracker : IAarrrEventTracker
    {
        private readonly ILogger _logger = LoggerFactory.GetLogger<AarrrEventTracker>();
        private readonly IFeedbackPayloadBuilder _feedbackPayloadBuilder;
        private readonly IBackendData _backendData;
        private readonly IAarrrClient _aaarrrClient;
        /// <summary>
        /// Nothing in this class clears it, so once allowed, tracking stays allowed for this
        /// instance.
        /// </summary>
        private bool _isTrackingEnabled;

        public AarrrEventTracker(IFeedbackPayloadBuilder feedbackPayloadBuilder, IBackendData backendData,
            IAarrrClient aaarrrClient)
        {
            _feedbackPayloadBuilder = feedbackPayloadBuilder;
            _backendData = backendData;
            _aaarrrClient = aaarrrClient;
        }

        public void AllowTracking()
        {
            _isTrackingEnabled = true;
        }

        public void UninstallFeedback(string reason, int reasonIndex, string comments)
        {
            if (!_isTrackingEnabled)
            {
                return;
            }

            // Empty backend data is logged and skipped rather than sent.
            if (_backendData.IsEmpty)
            {
                _logger.Info("Invalid userId, deviceId or licenseType");
                return;
            }

            var payload = _feedbackPayloadBuilder.BuildPayload(reason, reasonIndex, comments);

            _aaarrrClient.Track(payload);
        }
    }
}
