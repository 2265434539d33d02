/*
 * Holds a read-only record of an HTTP reply: status code, headers, body text and a request time
 * supplied by the caller, which the response extensions classify.
 */
using System;
using System.Net;

namespace Dalrotia.Common.Mixpanel.Mixpanel.NET
{
    internal sealed class MixpanelHttpResponse
    {
        /// <summary>
        /// Takes only status and headers from the HttpWebResponse; the body text must be read by
        /// the caller and passed in.
        /// </summary>
        public MixpanelHttpResponse(
            HttpWebResponse response,
            DateTime requestTime,
            string content)
            : this(response.StatusCode, response.Headers, requestTime, content) {}

        public MixpanelHttpResponse(
            HttpStatusCode statusCode,
            WebHeaderCollection headers,
            DateTime requestTime,
            string content)
        {
            StatusCode = statusCode;
            Headers = headers;
            Content = content;
            RequestTime = requestTime;
        }

        // ReSharper disable once InconsistentNaming
        public DateTime RequestTime { get; }
        public HttpStatusCode StatusCode { get; }
        public WebHeaderCollection Headers { get; }
        public string Content { get; }
    }
}
