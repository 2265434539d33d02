/*
 * Converts a DateTime to whole milliseconds since the 1970 epoch, ignoring DateTime.Kind, so
 * callers must pass UTC.
 */
using System;

namespace Dalrotia.Common.Mixpanel.Extensions
{
    internal static class DateTimeExtensions
    {
        private static readonly DateTime BaseDate = new DateTime(1970, 1, 1, 0, 0, 0);

        public static long ToUnixTimeStamp(this DateTime dateTime) =>
            (long)(dateTime - BaseDate).TotalMilliseconds;

    }
}
