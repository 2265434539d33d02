// Extension methods the service host calls and the first commit lacks.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using Dalrotia.Acp.Extensions;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.WinCore.Extensions
{
    public static class ServiceHostExtensions
    {
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>Seconds since 1970-01-01 UTC (DateTime.MaxValue gives the largest value, used as "never").</summary>
        public static long ToUnixTimeStamp(this DateTime dateTime)
        {
            return (long)(dateTime.ToUniversalTime() - UnixEpoch).TotalSeconds;
        }

        /// <summary>ISO 8601 in UTC with the "Z" zone, for example 2016-05-04T10:11:12Z.</summary>
        public static string ToIso8601WithUtcTimeZone(this DateTime dateTime)
        {
            return dateTime.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
        }

        /// <summary>The language's English name without the region, for example "German".</summary>
        public static string GetLanguageInEnglish(this CultureInfo culture)
        {
            return (culture.IsNeutralCulture || culture.Parent == null || culture.Parent.Equals(CultureInfo.InvariantCulture) ? culture : culture.Parent).EnglishName;
        }

        /// <summary>The first attribute of the type (or its bases, with inherit) that is a T; T may be an interface.</summary>
        public static T GetCustomAttribute<T>(this Type type, bool inherit) where T : class
        {
            return type.GetCustomAttributes(inherit).OfType<T>().FirstOrDefault();
        }

        public static string ToCsv(this IEnumerable<string> values)
        {
            return values == null ? string.Empty : string.Join(",", values);
        }

        /// <summary>Logs as info when the status code is a success, as a warning otherwise.</summary>
        public static void InfoOrWarn(this ILogger logger, HttpStatusCode statusCode, string message)
        {
            if (statusCode.IsSuccess())
            {
                logger.Info(message);
            }
            else
            {
                logger.Warn(message);
            }
        }
    }
}
