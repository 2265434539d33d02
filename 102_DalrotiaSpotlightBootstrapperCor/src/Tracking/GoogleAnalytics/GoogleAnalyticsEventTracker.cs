/*
 * Reports a successful install to the Google Analytics 4 Measurement Protocol collect endpoint.
 * InstallSuccess asks the tracking payload for a V4 request: if one exists it is posted as JSON,
 * otherwise an info line is logged. Send does not let exceptions escape. Any failure from the post
 * is logged, prefixed with the calling method's name, which CallerMemberName captures.
 */
using System;
using System.Runtime.CompilerServices;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper.Rest;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Tracking.GoogleAnalytics
{
    [ExportEx(typeof(IGoogleAnalyticsEventTracker))]
    internal class GoogleAnalyticsEventTracker : IGoogleAnalyticsEventTracker
    {
        private readonly ILogger _logger = LoggerFactory.GetLogger<GoogleAnalyticsEventTracker>();
        
        private readonly ITrackingPayload _data;
        private readonly IRestClient _restClient;
        /// <summary>
        /// Built once per type from the two constants below. Because they are const, their values
        /// are inlined at compile time, so the declaration order does not matter.
        /// </summary>
        private static readonly Uri ApiV4Uri = new Uri($"https://www.google-analytics.com/mp/collect?api_secret={ApiSecret}&measurement_id={MeasurementId}");
        private const string ApiSecret = "YOUR_API_SECRET";
        private const string MeasurementId = "YOUR_MEASUREMENT_ID";
        private const string ApiRoot = "https://www.google-analytics.com/";

        public GoogleAnalyticsEventTracker(
            ITrackingPayload data,
            IRestClient restClient)
        {
            _data = data;
            _restClient = restClient;
        }
        
        public void InstallSuccess()
        {
            // Match runs exactly one branch: Send when a payload exists, or the info log when it
            // does not.
            _data.ToV4Request().Match(
                payload => Send(payload),
                () => _logger.Info("InstallSuccess: Not tracking, no data available."));
        }

        /// <summary>
        /// method defaults to the caller's name, so a call from InstallSuccess logs as
        /// "InstallSuccess: ...".
        /// </summary>
        private void Send(V4.Payload payload, [CallerMemberName] string method = null)
        {
            try
            {
                var response = _restClient.Post(ApiV4Uri, payload, new HeadersBuilder().JsonContentType());
                // A failed response only logs a warning with the numeric code, for example
                // "Response code is 400". Exceptions go to the catch below.
                if (response.IsSuccessful)
                {
                    _logger.Debug($"{method}: Tracking request succeeded");
                }
                else
                {
                    _logger.Warn($"{method}: Tracking request failed. Response code is {(int)response.StatusCode}");
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception, $"{method}: Tracking request failed");
            }
        }
    }
}
