/*
 * Sends an uninstall feedback event. The constructor loads user, device and license data that is
 * stored as JSON in the security registry. UninstallFeedback later checks that data, has the
 * builder turn it and the comments into a payload, and posts the payload with a bearer token to
 * the URI chosen for the configured environment.
 */
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper.Rest;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using DryIocAttributes;
using System.Collections.Generic;
using System.Net;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Tracking
{
    [ExportEx(typeof(IAarrrEventTracker))]
    public sealed class AarrrEventTracker : IAarrrEventTracker
    {
        private const string ConnectServicesRegSubKey = "ConnectServices";

        private readonly IRestClient _restClient;
        private readonly IJsonSerializer _jsonSerializer;
        private readonly IDalrotiaSecurityRegistry _dalrotiaSecurityRegistry;
        private readonly ILogger<AarrrEventTracker> _logger = new Logger<AarrrEventTracker>();
        private readonly IUninstallFeedbackBuilder _feedbackBuilder;
        private readonly IProgramOptions _programOptions;
        private readonly ITrackingOptions _trackingOptions;

        /// <summary>
        /// This value is sent as the bearer credential on every post.
        /// </summary>
        public string Token => "<TRACKING_TOKEN>";

        public AarrrEventTracker(IDalrotiaSecurityRegistry dalrotiaSecurityRegistry, IRestClient restClient, IJsonSerializer jsonSerializer,
            IProgramOptions programOptions, ITrackingOptions trackingOptions, IUninstallFeedbackBuilder feedbackBuilder)
        {
            _dalrotiaSecurityRegistry = dalrotiaSecurityRegistry;
            _restClient = restClient;
            _jsonSerializer = jsonSerializer;
            _feedbackBuilder = feedbackBuilder;
            _programOptions = programOptions;
            _trackingOptions = trackingOptions;
            // Runs once, during construction, so registry data written later is not seen by this
            // instance.
            CollectTelemetryData();
        }

        public void UninstallFeedback(string comments)
        {
            // DEV tracking sends nothing, whatever data was loaded.
            if (_trackingOptions.TrackingProject == TrackingProject.DEV)
            {
                _logger.Info("AARRR events disabled.");
                return;
            }

            // When no JSON was stored, the struct keeps its default null fields, so this check
            // also stops the post in that case.
            if (string.IsNullOrEmpty(_aarrrBackendData.UserId) || string.IsNullOrEmpty(_aarrrBackendData.DeviceId) || string.IsNullOrEmpty(_aarrrBackendData.LicenseType))
            {
                _logger.Info("Invalid userId, deviceId or licenseType");
                return;
            }

            // The builder reads bundle, experiment, version and language at call time, so those
            // values reflect the state when feedback is sent.
            var payload = _feedbackBuilder.BuildPayload(_aarrrBackendData, comments);

            var response = _restClient.Post<UninstallFeedbackPayload>(GetEventResourceUri(), payload, new Dictionary<string, string>()
            {
                ["Authorization"] = "Bearer " + Token,
                ["Content-Type"] = "text/plain; charset=utf-8"
            });

            // A null response and a 200 response are both silent; any other status is only logged.
            if (response != null && response.StatusCode != HttpStatusCode.OK)
            {
                _logger.Error($"Post response: {response.StatusCode}");
            }
        }

        private void CollectTelemetryData()
        {
            var json = _dalrotiaSecurityRegistry.Read(ConnectServicesRegSubKey, nameof(AarrrBackendData), string.Empty);
            if (string.IsNullOrEmpty(json))
            {
                return;
            }
            _aarrrBackendData = _jsonSerializer.DeserializeObject<AarrrBackendData>(json);
        }

        private AarrrBackendData _aarrrBackendData;

        public struct AarrrBackendData
        {
            public string UserId;
            public string DeviceId;
            public string LicenseType;
        }
        
        private System.Uri GetEventResourceUri()
        {
            // Only BackendEnvironment.Acc selects the second URI; every other environment value
            // gets the first.
            if (_programOptions.Environment != Configuration.BackendEnvironment.Acc)
            {
                return new System.Uri($"https://api.events.example/v2/app-events");
            }
            return new System.Uri($"https://api-acc.events.example/v2/app-events");
        }
    }
}
