/*
 * Static helpers that turn Unix seconds into UTC DateTimes, format dates as round-trip ISO 8601
 * text, and map a DayOfWeek onto the Task Scheduler day flags.
 */
#region Usings

using System;
using System.Globalization;
using Microsoft.Win32.TaskScheduler;

#endregion

namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    #region Class

    public static class DateUtils
    {
        #region Members

        private static readonly DateTime UnixEpochDateTimeUtc = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        #endregion

        #region Methods

        /// <summary>
        /// Fractional seconds are kept, and the result has DateTimeKind.Utc.
        /// </summary>
        public static DateTime FromUnixTime(double unixTime)
        {
            return UnixEpochDateTimeUtc.AddSeconds(unixTime);
        }

        public static string ToString(DateTime dateTime)
        {
            return dateTime.ToString("O", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Shifts 1 left by the day number: Sunday (0) gives 1 and Wednesday (3) gives 8.
        /// </summary>
        public static DaysOfTheWeek ToDaysOfTheWeek(this DayOfWeek dayOfWeek)
        {
            return (DaysOfTheWeek) (1 << (int) dayOfWeek);
        }

        #endregion
    }

    #endregion
}
