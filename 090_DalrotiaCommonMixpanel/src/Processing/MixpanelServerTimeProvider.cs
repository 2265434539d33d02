/*
 * Estimates server time by storing the difference between a reply's Date header and the client
 * time of its request, then adds that offset to event client times. Initialize fetches the
 * configured URL once to set the offset, and later replies passed to AdjustOffset refresh it. All
 * state is read and written under one lock because the queue worker and other callers share it.
 */
using System;
using System.Globalization;
using System.Net;
using Dalrotia.Common.Mixpanel.Logging;
using Dalrotia.Common.Mixpanel.Mixpanel.NET;

namespace Dalrotia.Common.Mixpanel.Processing
{
    /// <summary>Keeps the offset between the client clock and the Date header of Mixpanel's replies.</summary>
    internal sealed class MixpanelServerTimeProvider : IServerTimeProvider
    {
        private readonly IMixpanelClientOptionsFactory _optionsFactory;
        private readonly MixpanelHttp _http;
        private readonly ILogger _logger;
        private readonly object _lock = new object();
        /// <summary>
        /// Null until a reply with a parseable Date header arrives; IsInitialized reports whether
        /// that has happened.
        /// </summary>
        private TimeSpan? _offset;
        private DateTime _lastClientTime = DateTime.MinValue;

        public MixpanelServerTimeProvider(IMixpanelClientOptionsFactory optionsFactory, MixpanelHttp http, ILogger logger)
        {
            _optionsFactory = optionsFactory;
            _http = http;
            _logger = logger;
        }

        public bool IsInitialized
        {
            get { lock (_lock) return _offset.HasValue; }
        }

        public bool Initialize()
        {
            var options = _optionsFactory.Create();
            var response = _http.Get(options.MixpanelUrl, options.RequestTimeout);
            return AdjustOffset(response.RequestTime, response.Headers);
        }

        public bool AdjustOffset(DateTime clientDateTime, WebHeaderCollection responseHeaders)
        {
            // The header is parsed as universal time. A missing or unparseable header leaves the
            // previous offset and last client time unchanged.
            var date = responseHeaders?[HttpResponseHeader.Date];
            if (string.IsNullOrEmpty(date) || !DateTime.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var serverTime))
            {
                _logger.Debug("No server time in the response headers");
                return false;
            }

            lock (_lock)
            {
                // For example, a server Date of 12:00:05 for a request sent at 12:00:00 client
                // time gives +5 s, so a client time of 09:00:00 maps to 09:00:05.
                _offset = serverTime - clientDateTime;
                _lastClientTime = clientDateTime;
            }
            return true;
        }

        public DateTime? TryGetAdjustedDateTime(DateTime clientDateTime)
        {
            lock (_lock)
            {
                // Client times more than five days before the last measurement get no adjustment.
                // For example, if the last reply came on the 10th, an event from the 4th returns
                // null. Times after the measurement are adjusted without any limit.
                if (!_offset.HasValue || clientDateTime < _lastClientTime - TimeSpan.FromDays(5))
                {
                    return null;
                }
                return clientDateTime + _offset.Value;
            }
        }
    }
}
