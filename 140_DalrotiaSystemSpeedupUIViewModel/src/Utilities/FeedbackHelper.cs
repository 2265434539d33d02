/*
 * Decides whether to show a feedback prompt, using three settings values: an updated flag, the
 * install time and the time the prompt was last shown. Each IsTimeToShow call first rereads these
 * into static fields, so they reflect the settings at that call. The first overload is purely
 * time-based. The second uses the same time checks only to choose between small and large
 * thresholds for issues solved or bytes freed.
 */
using System;
using System.Globalization;
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.UI.ViewModels.Utilities
{
    public static class FeedbackHelper
    {
        /// <summary>
        /// Index 0 is the minimum days since install; index 1 is the minimum days since the prompt
        /// was last shown.
        /// </summary>
        private static readonly uint[] MinDaysElapsed = { 3, 90 };
        /// <summary>
        /// Index 0 applies when both time checks pass, index 1 otherwise; the same holds for
        /// MinSpaceFreed.
        /// </summary>
        private static readonly uint[] MinIssuesFixed = { 10000, 30000 };
        /// <summary>
        /// Multiplied by 1024³ before comparison, so 1 becomes 1,073,741,824 bytes.
        /// </summary>
        private static readonly uint[] MinSpaceFreed = { 1, 3 };	// in GB

        private static bool _justUpdated;
        private static string _installDate;
        private static string _lastShown;

        /// <summary>
        /// Tries the exact invariant format "yyyy-MM-ddTHH:mm" first, then a general parse under
        /// the current culture; null, empty or doubly unparsable input returns defaultValue.
        /// </summary>
        private static DateTime StringToDateTime(string s, DateTime defaultValue)
        {
            if (string.IsNullOrEmpty(s))
            {
                return defaultValue;
            }

            try
            {
                try
                {
                    return DateTime.ParseExact(s, "yyyy-MM-ddTHH:mm", CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    return DateTime.Parse(s);
                }
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        private static void ReadSettings(ISettingsServiceClient settingsService)
        {
            _justUpdated = settingsService.GetValue(new SettingsGetArgs
            {
                Section = "General",
                Key = "Updated",
                Default = "0"
            }).Value == "1";

            _installDate = settingsService.GetValue(new SettingsGetArgs
            {
                Section = "General",
                Key = "Installed",
                Default = ""
            }).Value;

            _lastShown = settingsService.GetValue(new SettingsGetArgs
            {
                Section = "UserInterface",
                Key = "FeedbackShown",
                Default = ""
            }).Value;
        }

        public static bool IsTimeToShow(ISettingsServiceClient settingsService)
        {
            ReadSettings(settingsService);

            // Missing or unparsable dates become MinValue, so the elapsed time is huge and that
            // check passes.
            return ((!_justUpdated) &&
                    (DateTime.Now - StringToDateTime(_installDate, DateTime.MinValue) > TimeSpan.FromDays(MinDaysElapsed[0])) &&
                    (DateTime.Now - StringToDateTime(_lastShown, DateTime.MinValue) > TimeSpan.FromDays(MinDaysElapsed[1])));
        }

        public static bool IsTimeToShow(ISettingsServiceClient settingsService, long issuesSolved, long spaceFreed)
        {
            ReadSettings(settingsService);

            if (_justUpdated)
            {
                return false;
            }

            // Select either the small values or the large ones.
            uint minIssuesFixed;
            long minSpaceFreed;
            // A missing install date here defaults to Now, giving about zero elapsed days. This
            // fails the 3-day check and selects the larger thresholds. A missing last-shown date
            // still passes.
            if ((DateTime.Now - StringToDateTime(_installDate, DateTime.Now) > TimeSpan.FromDays(MinDaysElapsed[0])) &&
                (DateTime.Now - StringToDateTime(_lastShown, DateTime.MinValue) > TimeSpan.FromDays(MinDaysElapsed[1])))
            {
                minIssuesFixed = MinIssuesFixed[0];
                minSpaceFreed = MinSpaceFreed[0] * 1024L * 1024L * 1024L;
            }
            else
            {
                minIssuesFixed = MinIssuesFixed[1];
                minSpaceFreed = MinSpaceFreed[1] * 1024L * 1024L * 1024L;
            }

            // Either threshold suffices and both comparisons are strict, e.g. 10001 issues with 0
            // bytes returns true under the small thresholds, but 10000 does not.
            return (issuesSolved > minIssuesFixed) || (spaceFreed > minSpaceFreed);
        }
    }
}
