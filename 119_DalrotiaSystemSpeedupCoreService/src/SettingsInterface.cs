/*
 * Arguments for writing and reading one setting addressed by Section and Key, plus Defaults, a set
 * of named string values. Every default is a string even when it holds a number or a 0/1 value, so
 * a reader must parse it before using it as a number. A get request carries its own Default and an
 * IgnoreCache flag.
 */
using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// All three values are strings, so numbers and flags travel as text, matching the string
    /// members of Defaults.
    /// </summary>
    [Serializable]
    public class SettingsSetArgs : DefaultArgs
    {
        public String Section { get; set; }
        public String Key { get; set; }
        public String Value { get; set; }
    }

    [Serializable]
    public class SettingsGetArgs : DefaultArgs
    {
        public String Section { get; set; }
        public String Key { get; set; }
        /// <summary>
        /// The fallback travels with the request, so a caller can pass one of the Defaults strings,
        /// such as Defaults.SkipCreatedWithin with its "30".
        /// </summary>
        public String Default { get; set; }
        public bool IgnoreCache { get; set; }
    }

    /// <summary>
    /// All members are const except the last three, which are public static fields. A const value
    /// is copied into each calling assembly at build time, while a static field is read at run time
    /// and can be reassigned by any code.
    /// </summary>
    public static class Defaults
    {
        public const string RunOnStartup = "1";
        public const string SkipCreatedWithinEnabled = "0";
        public const string SkipCreatedWithin = "30";
        public const string RepairAfterScan = "0";
        public const string ShutdownAfterRepair = "0";
        public const string ScanCreateRestorePoint = "1";
        public const string HideMicrosoft = "1";
        public const string BootCreateRestorePoint = "1";
        public const string SkipLargerThanEnabled = "0";
        public const string SkipLargerThan = "10";
        public const string SuperMode = "0";  // Regedit only
        public const string NoProxyReconfig = "0"; // Regedit only
        public const string AdditionalLocations = ""; // Regedit only
        public const string BootGuardOptimizedEntries = "1";
        public const string JunkMergeScan = "1";
        public const string MergeScan = "1"; // used by the host (095), declared nowhere; as JunkMergeScan
        public const string ShowHarmfulCheckConfirmation = "1";
        public const string ShowBootTime = "0";
        public const string StartupGuardNotifications = "1";
        public const string StartupGuardNotifyDelay = "60";
        public const string OnWatchEnabled = "1";
        public const string MinNumberOfIssues = "50";
        public const string MinSizeOfJunk = "200"; // MB
        public const string OnWatchPeriod = "24";

        public const string MaintenanceMode = "0";
        public const string MaintenancePeriod = "24"; // hours, used by the maintenance task (095), declared nowhere; as OnWatchPeriod
        public const string ShowCleanupResults = "1";
        public const string LicenseCheckPeriod = "8";
        public const string SilentMode = "0";
        public const string SilentModeOff = "0";

        // Repair
        public const string NumberOfRestarts = "5";
        /// <summary>
        /// Counts stay strings here too: SecondsToRestart "15" must be parsed to 15 before use as a
        /// number.
        /// </summary>
        public const string SecondsToRestart = "15";
        public const string TriesToGetImprovedTime = "2";

        // Regedit only
        public const string AdvancedSettings = "0";
        public const string ScheduledStartup = "1";

        // Last usage
        public const string AccessedDaysOld = "14";
        public const string CreatedDaysOld = "14";

        // Regedit only
        public const string NotifyUnreliableRestorePoints = "1";

        public const string ShellContextMenu = "1";

        // Disk Explorer
        public const string CustomBackupFolder = "0";
        public const string CustomBackupFolderName = "OrganiZen";

        public const string NewFeature = "0";
        public const string LastPromoFeatureId = "0";
        public const string OnWatchNotificationPeriod = "4";
        public const string ExclusionsExpPeriod = "1440";
        public const string RemoveDuplicates = "1";
        public const string ExcludeCleaned = "1";
        public const string TaskSchedulerDelayTimeInMin = "5";
        public const string TargetDisplayBrightness = "30";
        public const string DuplicateFileFinderIgnoreSmallFiles = "1";
        public const string CalculateBootTime = "1";
        /// <summary>
        /// Reassigning one of these static fields changes the value every later reader in the
        /// process sees, unlike the const members above.
        /// </summary>
        public static string FileShredderAlgorithm = "0";
        public static string FileShredderLastMilitary = "9";
        public static string DiskOptimizerActiveProfile = "3";
    }
}
