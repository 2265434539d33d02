using System;
using System.Globalization;
using Dalrotia.Optimizer.Core.Services.Interface;

namespace Dalrotia.Optimizer.UI.ViewModels
{
    /// <summary>
    /// Provides methods and properties related to decision making for the
    /// feedback dialog.
    /// </summary>
    public static class FeedbackHelper
    {
        /// <remarks>
        /// Thresholds for showing the dialog. At the current time, the dialog
        /// is shown only after a sufficient amount of time elapsed since the
        /// application's installation, and since the dialog's last presentation,
        /// and it is shown either after a number of issues are fixed OR an
        /// amount of space is freed.
        /// </remarks>
        private static readonly uint[] MinDaysElapsed = { 3, 90 };
        /// <summary>
        /// Index 0 holds the relaxed thresholds, used when both time conditions hold. Index 1 holds
        /// the strict thresholds used otherwise.
        /// </summary>
        private static readonly uint[] MinIssuesFixed = { 10000, 30000 };
        /// <summary>
        /// These values are in GB. The byte value is computed in uint arithmetic, so 4 or more
        /// would wrap before it is widened to long. 3 gives 3221225472 bytes.
        /// </summary>
        private static readonly uint[] MinSpaceFreed = { 1, 3 };

        // Settings to be read
        private static bool _justUpdated;
        private static string _installDate;
        private static string _lastShown;


        /// <summary>
        /// Parses the specified string into a DateTime type.
        /// </summary>
        /// <param name="s">The string to parse.</param>
        /// <param name="defaultValue">The value to return if the string
        /// cannot be successfully parsed.</param>
        /// <returns>Returns the resulting DateTime value.</returns>
        static DateTime StringToDateTime(string s, DateTime defaultValue)
        {
            // Parse the date using the predefined format and culture
            // (with fallback to a more lenient parsing approach)
            DateTime d;
            if (string.IsNullOrEmpty(s)) return defaultValue;
            try
            {
                // Settings are expected in this invariant format, such as 2000-01-31T13:45. Other
                // text falls back to culture-dependent parsing, and if that also fails the default
                // is returned.
                d = DateTime.ParseExact(s, "yyyy-MM-ddTHH:mm",
                    CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                try { d = DateTime.Parse(s); }
                catch (Exception) { d = defaultValue; }
            }

            return d;
        }


        static void ReadSettings(ISettingsServiceClient settingsService)
        {
            // Settings are read again on every check and stored in static fields, so concurrent
            // callers share the same values.
            _justUpdated = settingsService.GetValue(new SettingsGetArgs
                {
                    Section = "General", Key = "Updated", Default = "0"
                })
                .Value == "1";

            _installDate = settingsService.GetValue(new SettingsGetArgs
                {
                    Section = "General", Key = "Installed", Default = ""
                })
                .Value;

            _lastShown = settingsService.GetValue(new SettingsGetArgs
                {
                    Section = "UserInterface", Key = "FeedbackShown", Default = ""
                })
                .Value;
        }

        /// <summary>
        /// Indicates whether it is appropriate to show the feedback dialog
        /// at this time.
        /// </summary>
        /// <remarks>
        /// Thresholds for showing the dialog are used.
        /// </remarks>
        public static bool IsTimeToShow(ISettingsServiceClient settingsService)
        {
            // Read settings
            ReadSettings(settingsService);

            // If the application was recently updated, don't perform any checks
            if (_justUpdated) return false;

            // A missing or unparsable date counts as DateTime.MinValue, which makes the elapsed
            // time huge. So a missing install date or last-shown date passes these checks.
            return ((DateTime.Now - StringToDateTime(_installDate,
                        DateTime.MinValue)) > TimeSpan.FromDays(MinDaysElapsed[0]))
                && ((DateTime.Now - StringToDateTime(_lastShown,
                        DateTime.MinValue)) > TimeSpan.FromDays(MinDaysElapsed[1]));

        }

        /// <summary>
        /// Indicates whether it is appropriate to show the feedback dialog
        /// at this time.
        /// </summary>
        /// <param name="settingsService">
        /// Where to look for the signals of a recent install or update.
        /// </param>
        /// <param name="issuesSolved">
        /// The number of issues fixed in the system.
        /// </param>
        /// <param name="spaceFreed">
        /// The amount of disk space freed by the application.
        /// </param>
        /// <remarks>
        /// Does not show if the application has just been updated.
        /// If it was installed more than 3 days ago and the dialog was last shown
        /// more than 90 days ago:
        ///    shows if the number of issues fixed is >10000 or the amount of space freed is >1GB
        /// Otherwise:
        ///    shows if the number of issues fixed is >30000 or the amount of space freed is >3GB
        /// </remarks>
        public static bool IsTimeToShow(ISettingsServiceClient settingsService, long issuesSolved, long spaceFreed)
        {
            // Read settings
            ReadSettings(settingsService);

            // If the application was recently updated, don't perform any checks
            if (_justUpdated) return false;

            uint minIssuesFixed;
            long minSpaceFreed;

            // Unlike the overload above, a missing install date here defaults to now. That makes
            // the elapsed time zero, so the strict thresholds apply.
            if (((DateTime.Now - StringToDateTime(_installDate, DateTime.Now)) > TimeSpan.FromDays(MinDaysElapsed[0]))
                && ((DateTime.Now - StringToDateTime(_lastShown, DateTime.MinValue)) > TimeSpan.FromDays(MinDaysElapsed[1])))
            {
                minIssuesFixed = MinIssuesFixed[0];
                minSpaceFreed = MinSpaceFreed[0] * 1024 * 1024 * 1024; // equals to 1GB
            }
            else
            {
                minIssuesFixed = MinIssuesFixed[1];
                minSpaceFreed = MinSpaceFreed[1] * 1024 * 1024 * 1024; // equals to 3GB
            }

            // Both comparisons are strict. Exactly 10000 issues or exactly 1 GB does not qualify.
            return issuesSolved > minIssuesFixed || spaceFreed > minSpaceFreed;
        }
    }
}
