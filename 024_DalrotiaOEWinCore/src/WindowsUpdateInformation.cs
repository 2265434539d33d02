/*
 * Reports Windows Update status as an auto-update flag plus the last install and last search times
 * in Unix time. On major OS version 10 or above it returns fixed values; otherwise it queries the
 * Windows Update Agent's settings and results.
 */
using System;
using WUApiLib;
using Dalrotia.OE.WinCore.Interface;
using ServiceStack.Text;

namespace Dalrotia.OE.WinCore
{
    internal class WindowsUpdateInformation
    {
        public static WindowsUpdateData GetWindowsUpdateData()
        {
            // This branch skips the agent entirely and reports auto-update on, with both times
            // zero.
            if(IsWindows10OrHigher())
            {
                return new WindowsUpdateData
                {
                    AutoUpdate = 1,
                    LastAppliedUpdate = 0,
                    LastCheckedUpdate = 0
                };
            }

            // Either success date can be null, so each falls back to a fixed UTC date before
            // ServiceStack's ToUnixTime conversion.
            var wua = new AutomaticUpdatesClass();
            // Only scheduled installation (4) counts as auto-update; levels 0 through 3 give 0.
            return new WindowsUpdateData
            {
                AutoUpdate = (WindowsUpdatesNotificationLevel)wua.Settings.NotificationLevel == WindowsUpdatesNotificationLevel.AutomaticNotificationLevelScheduledInstallation ? 1 : 0,
                LastAppliedUpdate = ((DateTime)(wua.Results.LastInstallationSuccessDate ?? new DateTime(621355968000000000, DateTimeKind.Utc))).ToUnixTime(),
                LastCheckedUpdate = ((DateTime)(wua.Results.LastSearchSuccessDate ?? new DateTime(621355968000000000, DateTimeKind.Utc))).ToUnixTime()
            };
        }

        private static bool IsWindows10OrHigher()
        {
            // Only the major number is compared, so 10.0 and above match.
            return Environment.OSVersion.Version.Major >= 10;
        }
    }

    /// <summary>
    /// Members are numbered so the cast from the agent's integer level lands on them directly.
    /// </summary>
    public enum WindowsUpdatesNotificationLevel
    {
        AutomaticNotificationLevelNotConfigured = 0,
        AutomaticNotificationLevelDisabled = 1,
        AutomaticNotificationLevelNotifyBeforeDownload = 2,
        AutomaticNotificationLevelNotifyBeforeInstallation = 3,
        AutomaticNotificationLevelScheduledInstallation = 4
    }
}
