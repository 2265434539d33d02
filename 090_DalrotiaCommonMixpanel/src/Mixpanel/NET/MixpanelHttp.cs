/*
 * This sends events to Mixpanel over HTTP. MixpanelTracker turns each event into Mixpanel's event
 * JSON, with the token, user id, time and insert id merged into its properties. It encodes the
 * list as a base64 form field and posts it through MixpanelHttp. MixpanelHttp returns the status,
 * headers, time and body of any reply, including error statuses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Dalrotia.Common.Mixpanel.Extensions;
using Dalrotia.Common.Mixpanel.Mixpanel.NET.Events;
using Dalrotia.Common.Mixpanel.Processing;
using TinyJson;

namespace Dalrotia.Common.Mixpanel.Mixpanel.NET
{
    /// <summary>Plain HTTP calls; a reply of any status is returned, a failed connection gives status 0.</summary>
    internal sealed class MixpanelHttp
    {
        public MixpanelHttpResponse Get(Uri url, TimeSpan timeout) => Send(url, "GET", null, timeout);

        public MixpanelHttpResponse Post(Uri url, string formBody, TimeSpan timeout) => Send(url, "POST", formBody, timeout);

        private static MixpanelHttpResponse Send(Uri url, string method, string formBody, TimeSpan timeout)
        {
            // The time is taken before the request is sent, so it marks when the call began, not
            // when the reply arrived.
            var requestTime = DateTime.UtcNow;
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            // The timeout is truncated to whole milliseconds and applies to getting the request
            // stream and to getting the response.
            request.Timeout = (int)timeout.TotalMilliseconds;
            try
            {
                if (formBody != null)
                {
                    var bytes = Encoding.UTF8.GetBytes(formBody);
                    request.ContentType = "application/x-www-form-urlencoded";
                    request.ContentLength = bytes.Length;
                    using (var stream = request.GetRequestStream())
                    {
                        stream.Write(bytes, 0, bytes.Length);
                    }
                }

                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    return Read(response, requestTime);
                }
            }
            catch (WebException error) when (error.Response is HttpWebResponse response)
            {
                using (response)
                {
                    return Read(response, requestTime);
                }
            }
            catch (WebException)
            {
                // Without any reply, for example on a DNS failure or a timeout, the result has
                // status 0, empty headers and a null body. Exceptions other than WebException
                // reach the caller.
                return new MixpanelHttpResponse(0, new WebHeaderCollection(), requestTime, null);
            }
        }

        private static MixpanelHttpResponse Read(HttpWebResponse response, DateTime requestTime)
        {
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return new MixpanelHttpResponse(response, requestTime, reader.ReadToEnd());
            }
        }
    }

    /// <summary>Posts events to the "track" endpoint as base64 JSON, the form Mixpanel's API takes.</summary>
    internal sealed class MixpanelTracker
    {
        private readonly MixpanelHttp _http;
        private readonly IMixpanelClientOptionsFactory _optionsFactory;

        public MixpanelTracker(MixpanelHttp http, IMixpanelClientOptionsFactory optionsFactory)
        {
            _http = http;
            _optionsFactory = optionsFactory;
        }

        public MixpanelHttpResponse Track(params MixpanelEvent[] events)
        {
            // Options are created anew on every call, so the URL and timeout can change between
            // sends.
            var options = _optionsFactory.Create();
            var payload = events.Select(e =>
            {
                // The event's own properties are copied first, and the four keys set below then
                // overwrite any entries with the same names. $insert_id carries the event id,
                // which Mixpanel uses to drop duplicates.
                var properties = new Dictionary<string, object>(e.Properties)
                {
                    ["token"] = e.TrackingToken,
                    ["distinct_id"] = e.DistinctId,
                    ["time"] = (e.AdjustedTime ?? e.ClientTime).ToUnixTimeStamp(),
                    ["$insert_id"] = e.Id
                };
                return new Dictionary<string, object> { ["event"] = e.Name, ["properties"] = properties };
            }).ToList();

            // The list is serialized to JSON, base64-encoded, then URL-escaped, because base64
            // '+', '/' and '=' would otherwise be misread in a form body.
            var body = "data=" + Uri.EscapeDataString(payload.ToJson().Base64Encode());
            // "track" is resolved relative to MixpanelUrl. With a trailing slash it is appended to
            // the path; without one it replaces the last path segment.
            return _http.Post(new Uri(options.MixpanelUrl, "track"), body, options.RequestTimeout);
        }
    }
}
