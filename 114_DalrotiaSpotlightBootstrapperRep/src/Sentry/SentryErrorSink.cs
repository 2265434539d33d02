/*
 * Sends one Sentry event for a failed component run, with the exit code, component id, telemetry
 * id and each log excerpt as extra string fields. Nothing is sent when the list is null or empty.
 */
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.Spotlight.Bootstrapper.Core.Tracking;
using Dalrotia.Spotlight.Bootstrapper.ReportingTool.DataCollection;
using SharpRaven;
using SharpRaven.Data;

namespace Dalrotia.Spotlight.Bootstrapper.ReportingTool.Sentry
{
    internal sealed class SentryErrorSink : IErrorSink
    {
        private readonly IRavenClient _ravenClient;
        private readonly ILogSanitizer _sentryLogSanitizer;
        private readonly ITrackingOptions _trackingOptions;

        public SentryErrorSink(ILogSanitizer logSanitizer, IRavenClient ravenClient, ITrackingOptions trackingOptions)
        {
            _ravenClient = ravenClient;
            _sentryLogSanitizer = logSanitizer;
            _trackingOptions = trackingOptions;
        }

        public void SendEvent(int exitCode, string componentId, IList<LogFileData> logFileData)
        {
            if (logFileData?.Any() != true)
            {
                return;
            }

            var extra = new Dictionary<string, string>
            {
                ["ExitCode"] = exitCode.ToString(),
                ["ComponentId"] = componentId,
                ["DistinctId"] = _trackingOptions.TelemetryId
            };

            foreach (LogFileData fileData in logFileData)
            {
                // The key is the sanitized "name (size)", e.g. "setup.log (12 KB)", and the value
                // is the sanitized text. If two files produce the same key, the later one
                // overwrites the earlier.
                extra[_sentryLogSanitizer.Sanitize($"{fileData.Name} ({fileData.Size})")] = _sentryLogSanitizer.Sanitize(fileData.Data);
            }

            // The message carries the exit code and component, e.g. "Error 5 during installation
            // of bootstrapper".
            var sentryEvent = new SentryEvent($"Error {exitCode} during installation of {componentId}")
            {
                Extra = extra
            };

            _ravenClient.Capture(sentryEvent);
        }
    }
}
