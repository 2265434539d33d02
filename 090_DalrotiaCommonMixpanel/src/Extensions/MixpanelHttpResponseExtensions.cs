/*
 * Sorts a Mixpanel response into success, recoverable error or unrecoverable error; the three are
 * mutually exclusive and together cover every response.
 */
using System;
using System.Net;
using Dalrotia.Common.Mixpanel.Mixpanel.NET;

namespace Dalrotia.Common.Mixpanel.Extensions
{
    internal static class MixpanelHttpResponseExtensions
    {
        public static bool IsSuccess(this MixpanelHttpResponse response) =>
            IsSuccessfulStatusCode(response.StatusCode) && IsExpectedContent(response.Content);

        public static bool IsRecoverableError(this MixpanelHttpResponse response) =>
            !response.IsSuccess() && !response.IsUnrecoverableError();

        /// <summary>
        /// Status 400 is unrecoverable, as is a 2xx reply whose body is not exactly "1"; e.g. 500
        /// or 429 counts as recoverable.
        /// </summary>
        public static bool IsUnrecoverableError(this MixpanelHttpResponse response) =>
            response.StatusCode == HttpStatusCode.BadRequest ||
            IsSuccessfulStatusCode(response.StatusCode) && !IsExpectedContent(response.Content);

        /// <summary>
        /// Ambiguous is 300, so this accepts 200 through 299.
        /// </summary>
        private static bool IsSuccessfulStatusCode(HttpStatusCode statusCode) =>
            statusCode >= HttpStatusCode.OK && statusCode < HttpStatusCode.Ambiguous;

        private static bool IsExpectedContent(String content) => content == "1";
    }
}
