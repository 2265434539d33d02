/*
 * Posts a tracking payload to the backend's v2/app-events resource with a bearer token, unless the
 * tracking options select no project. Responses other than 200 OK are logged as errors, and a null
 * response is ignored.
 */
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using System.Collections.Generic;
using System.Net;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper.Rest;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Tracking.Aarrr
{
    [ExportEx(typeof(IAarrrClient))]
    internal class AarrrClient : IAarrrClient
    {
        /// <summary>
        /// Sent as the Bearer value of the Authorization header on every post.
        /// </summary>
        private const string Token =
            "YOUR_APP_EVENTS_TOKEN";

        private readonly ILogger _logger = LoggerFactory.GetLogger<AarrrClient>();
        private readonly IRestClient _restClient;
        private readonly IBackendConfig _backendConfig;
        private readonly ITrackingOptions _trackingOptions;

        public AarrrClient(IRestClient restClient, IBackendConfig backendConfig, ITrackingOptions trackingOptions)
        {
            _restClient = restClient;
            _backendConfig = backendConfig;
            _trackingOptions = trackingOptions;
        }

        public void Track<T>(T payload) where T : class
        {            
            // With TrackingProject.None, no request is made and only an info line is logged.
            if (_trackingOptions.TrackingProject == TrackingProject.None)
            {
                _logger.Info("AARRR events disabled.");
                return;
            }
            // The resource URL is resolved by the backend configuration on each call. The payload
            // object goes to the REST client unchanged, with a plain-text UTF-8 content type
            // header.
            var response = _restClient.Post(
                _backendConfig.GetResourceUrl("v2/app-events"),
                payload,
                new Dictionary<string, string>
                {
                    { "Authorization", "Bearer " + Token },
                    { "Content-Type", "text/plain; charset=utf-8" }
                });

            // Any status except OK is logged as an error, including other 2xx codes such as 204.
            if (response != null && response.StatusCode != HttpStatusCode.OK)
            {
                _logger.Error($"Post response: {response.StatusCode}");
            }
        }
    }
}
